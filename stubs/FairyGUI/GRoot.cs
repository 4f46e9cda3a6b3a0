// Stands in for FairyGUI's GRoot, Stage, StageCamera, UIConfig and UIContentScaler: the root of the UI on a screen of
// the engine stand-in's size; windows on top of each other, popups, and the frame that updates tweens and shown windows.
// Carries the modified FairyGUI's GRoot.LockBringTop and GetPoupPosition.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
	public class GRoot : GComponent
	{
		static GRoot _inst;
		/// <summary>While set, the top window stays on top: windows shown or brought forward go under it.</summary>
		public bool LockBringTop;
		List<GObject> _popupStack = new List<GObject>();

		public static GRoot inst
		{
			get
			{
				if (_inst == null)
					_inst = new GRoot();
				return _inst;
			}
		}

		GRoot()
		{
			name = "GRoot";
			SetSize(Screen.width, Screen.height);
			Stage.HookFrame();
		}

		/// <summary>Scales the UI so that the design resolution fits the screen by the match mode.</summary>
		public void SetContentScaleFactor(int designResolutionX, int designResolutionY, UIContentScaler.ScreenMatchMode screenMatchMode)
		{
			float sx = (float)Screen.width / designResolutionX;
			float sy = (float)Screen.height / designResolutionY;
			float f;
			if (screenMatchMode == UIContentScaler.ScreenMatchMode.MatchWidth)
				f = sx;
			else if (screenMatchMode == UIContentScaler.ScreenMatchMode.MatchHeight)
				f = sy;
			else
				f = Math.Min(sx, sy);
			scale = new Vector2(f, f);
			SetSize(Mathf.CeilToInt(Screen.width / f), Mathf.CeilToInt(Screen.height / f));
		}

		internal void ShowWindow(Window win)
		{
			win.Init();
			if (win.parent == this)
			{
				BringToFront(win);
				return;
			}
			Window top = GetTopWindow();
			AddChildAt(win, LockBringTop && top != null ? GetChildIndex(top) : numChildren);
		}

		internal void HideWindowImmediately(Window win)
		{
			if (win.parent != this)
				return;
			RemoveChild(win);
			win.NotifyHidden();
		}

		internal void BringToFront(Window win)
		{
			if (win.parent != this)
				return;
			Window top = GetTopWindow();
			if (LockBringTop && top != null && top != win)
				SetChildIndex(win, GetChildIndex(top) - (GetChildIndex(win) < GetChildIndex(top) ? 1 : 0));
			else
				SetChildIndex(win, numChildren - 1);
		}

		public Window GetTopWindow()
		{
			for (int i = numChildren - 1; i >= 0; i--)
			{
				Window w = GetChildAt(i) as Window;
				if (w != null)
					return w;
			}
			return null;
		}

		public bool hasAnyPopup
		{
			get { return _popupStack.Count > 0; }
		}

		public void ShowPopup(GObject popup)
		{
			ShowPopup(popup, null, null);
		}

		/// <summary>Shows popup on top, beside target (or at the pointer); a click outside it hides it.</summary>
		public void ShowPopup(GObject popup, GObject target, object downward = null)
		{
			if (_popupStack.Contains(popup))
				HidePopup(popup);
			_popupStack.Add(popup);
			if (popup is Window)
				ShowWindow((Window)popup);
			else
				AddChild(popup);
			popup.xy = GetPoupPosition(popup, target, downward);
		}

		public void HidePopup()
		{
			for (int i = _popupStack.Count - 1; i >= 0; i--)
				HidePopup(_popupStack[i]);
		}

		public void HidePopup(GObject popup)
		{
			if (!_popupStack.Remove(popup))
				return;
			if (popup is Window)
				((Window)popup).Hide();
			else if (popup.parent == this)
				RemoveChild(popup);
		}

		/// <summary>Where a popup goes: under target, or at the pointer, kept on the screen.</summary>
		public Vector2 GetPoupPosition(GObject popup, GObject target = null, object downward = null)
		{
			Vector2 pos;
			float th = 0;
			if (target != null)
			{
				pos = GlobalToLocal(target.LocalToGlobal(Vector2.zero));
				th = target.height;
			}
			else
				pos = GlobalToLocal(Stage.inst.touchPosition);
			if (pos.x + popup.width > width)
				pos.x = Math.Max(0, width - popup.width);
			pos.y += th;
			if (pos.y + popup.height > height)
				pos.y = Math.Max(0, pos.y - th - popup.height);
			return pos;
		}

		/// <summary>A click on obj hides the popups it is not part of.</summary>
		internal void CheckPopups(GObject obj)
		{
			for (int i = _popupStack.Count - 1; i >= 0; i--)
			{
				GObject popup = _popupStack[i];
				bool inside = false;
				for (GObject o = obj; o != null; o = o.parent)
				{
					if (o == popup)
					{
						inside = true;
						break;
					}
				}
				if (inside)
					break;
				HidePopup(popup);
			}
		}

		/// <summary>The topmost object under pt (in root coordinates) that takes touches, or null; a modal window
		/// covers everything under it.</summary>
		internal GObject HitTest(Vector2 pt)
		{
			if (!touchable)
				return null;
			for (int i = numChildren - 1; i >= 0; i--)
			{
				GObject child = GetChildAt(i);
				GObject hit = HitTest(child, pt);
				if (hit != null)
					return hit;
				Window win = child as Window;
				if (win != null && win.modal && win.visible)
					return win;
			}
			return null;
		}

		static GObject HitTest(GObject obj, Vector2 pt)
		{
			if (!obj.visible || !obj.touchable)
				return null;
			Vector2 local = new Vector2((pt.x - obj.x) / (obj.scaleX != 0 ? obj.scaleX : 1), (pt.y - obj.y) / (obj.scaleY != 0 ? obj.scaleY : 1));
			GComponent com = obj as GComponent;
			if (com != null)
			{
				for (int i = com.numChildren - 1; i >= 0; i--)
				{
					GObject hit = HitTest(com.GetChildAt(i), local);
					if (hit != null)
						return hit;
				}
				if (!com.opaque)
					return null;
			}
			if (local.x >= 0 && local.y >= 0 && local.x < obj.width && local.y < obj.height)
				return obj;
			return null;
		}

		/// <summary>One frame of the UI: tweens advance, then every shown window's OnUpdate.</summary>
		internal void Update()
		{
			GTween.Update(Time.unscaledDeltaTime);
			foreach (GObject child in GetChildren())
			{
				Window win = child as Window;
				if (win != null && win.parent == this)
					win.Update();
			}
		}
	}

	public class Stage
	{
		static Stage _inst;
		static bool _hooked;
		object _focus;

		public static Stage inst
		{
			get
			{
				if (_inst == null)
					_inst = new Stage();
				return _inst;
			}
		}

		/// <summary>What has the keyboard: an InputTextField while one is typed in, else the object last clicked or
		/// focused; nothing once that object has left the stage.</summary>
		public object focus
		{
			get
			{
				GObject obj = _focus is InputTextField ? ((InputTextField)_focus).owner : _focus as GObject;
				if (obj != null && (!obj.onStage || obj.isDisposed))
					_focus = null;
				return _focus;
			}
			set { _focus = value; }
		}

		/// <summary>The pointer in stage coordinates (y down).</summary>
		internal Vector2 touchPosition
		{
			get
			{
				Vector3 m = Input.mousePosition;
				return new Vector2(m.x, Screen.height - m.y);
			}
		}

		/// <summary>Whether the pointer is over a UI object that takes touches.</summary>
		public static bool isTouchOnUI
		{
			get { return GRoot.inst.HitTest(GRoot.inst.GlobalToLocal(inst.touchPosition)) != null; }
		}

		/// <summary>Makes the UI run once a frame with the engine stand-in's frame.</summary>
		internal static void HookFrame()
		{
			if (_hooked)
				return;
			_hooked = true;
			Engine.EveryFrame += OnFrame;
		}

		static void OnFrame()
		{
			GRoot.inst.Update();
		}

		public Camera GetRenderCamera()
		{
			return StageCamera.main;
		}
	}

	public static class StageCamera
	{
		static Camera _main;

		public static Camera main
		{
			get
			{
				if (_main == null)
				{
					GameObject go = new GameObject("Stage Camera");
					UnityEngine.Object.DontDestroyOnLoad(go);
					_main = go.AddComponent<Camera>();
				}
				return _main;
			}
		}
	}

	public static class UIConfig
	{
		public static string defaultFont = string.Empty;
		internal static bool bringWindowToFrontOnClick = true;
		internal static int defaultScrollStep = 25;
	}

	public class UIContentScaler
	{
		public enum ScreenMatchMode
		{
			MatchWidthOrHeight,
			MatchWidth,
			MatchHeight
		}
	}
}
