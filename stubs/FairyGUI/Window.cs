// Stands in for FairyGUI's Window, with this game's modified FairyGUI members (ShowOrUpdate, OnShowUpdate,
// OnShown(params), OnUpdate once a frame, MidBottom/LeftBottom/RightBottom, NoMove).
using System;
using UnityEngine;

namespace FairyGUI
{
	public class Window : GComponent
	{
		/// <summary>While set, windows can't be dragged.</summary>
		public static bool NoMove;
		// The game's copy of FairyGUI tells the game's global events when a window opens: the game listens here.
		public static event Action<Window> onOpened;
		public bool bringToFontOnClick = UIConfig.bringWindowToFrontOnClick;
		public bool modal;
		GComponent _contentPane;
		GComponent _frame;
		GObject _closeButton;
		GObject _dragArea;
		GObject _contentArea;
		bool _inited;

		public Window()
		{
		}

		/// <summary>The window's view; its child "frame" gives the close button, drag area and content area.</summary>
		public GComponent contentPane
		{
			get { return _contentPane; }
			set
			{
				if (_contentPane == value)
					return;
				if (_contentPane != null)
					RemoveChild(_contentPane);
				_contentPane = value;
				if (_contentPane == null)
					return;
				AddChild(_contentPane);
				SetSize(_contentPane.width, _contentPane.height);
				_frame = _contentPane.GetChild("frame") as GComponent;
				if (_frame != null)
				{
					closeButton = _frame.GetChild("closeButton");
					_dragArea = _frame.GetChild("dragArea");
					_contentArea = _frame.GetChild("contentArea");
				}
			}
		}

		public GObject closeButton
		{
			get { return _closeButton; }
			set
			{
				if (_closeButton != null)
					_closeButton.onClick.Remove(closeEventHandler);
				_closeButton = value;
				if (_closeButton != null)
					_closeButton.onClick.Add(closeEventHandler);
			}
		}

		public bool isShowing
		{
			get { return parent != null; }
		}

		public void Show()
		{
			ShowOrUpdate();
		}

		/// <summary>Shows the window (OnInit the first time, OnShown when it wasn't showing), then OnShowUpdate with objs.</summary>
		public void ShowOrUpdate(params object[] objs)
		{
			if (objs == null)
				objs = new object[0];
			bool wasShowing = isShowing;
			GRoot.inst.ShowWindow(this);
			if (!wasShowing)
			{
				OnShown(objs);
				if (onOpened != null)
					onOpened(this);
			}
			OnShowUpdate(objs);
		}

		public void Hide()
		{
			if (isShowing)
				DoHideAnimation();
		}

		public void HideImmediately()
		{
			GRoot.inst.HideWindowImmediately(this);
		}

		internal void Init()
		{
			if (_inited)
				return;
			_inited = true;
			OnInit();
		}

		public void BringToFront()
		{
			GRoot.inst.BringToFront(this);
		}

		public void MakeFullScreen()
		{
			SetSize(GRoot.inst.width, GRoot.inst.height);
		}

		public void MidBottom()
		{
			SetXY((int)((GRoot.inst.width - width) / 2), (int)(GRoot.inst.height - height));
		}

		public void LeftBottom()
		{
			SetXY(0, (int)(GRoot.inst.height - height));
		}

		public void RightBottom()
		{
			SetXY((int)(GRoot.inst.width - width), (int)(GRoot.inst.height - height));
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnShown(params object[] objs)
		{
		}

		protected virtual void OnShowUpdate(params object[] objs)
		{
		}

		/// <summary>Called once a frame while the window is showing.</summary>
		protected virtual void OnUpdate()
		{
		}

		protected virtual void OnHide()
		{
		}

		protected virtual void DoHideAnimation()
		{
			HideImmediately();
		}

		internal void Update()
		{
			OnUpdate();
		}

		internal void NotifyHidden()
		{
			OnHide();
		}

		void closeEventHandler(EventContext context)
		{
			Hide();
		}

		public override void Dispose()
		{
			if (isShowing)
				HideImmediately();
			base.Dispose();
		}
	}
}
