/*
 * Builds a single-use message dialog with buttons, a text field or a slider, and reports the
 * outcome as a string through one callback. Each static Show variant creates a new window and
 * stores its settings through UpdateShow, and OnShowUpdate applies those settings to the
 * controllers. The mode then decides what __clickMainBnt passes back. A button press sets clicked
 * before Close hides and disposes the window, so OnHide sends null only when the window was
 * dismissed some other way.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Message : Window
{
	private UI_WindowMessage UIInfo;
	private string title;
	private string txt;
	private string promptText;
	/// <summary>
	/// Index for the m_Btn controller. Above zero it also assigns the frame close button, and 2
	/// switches the m_hasClose page.
	/// </summary>
	private int bnt;
	/// <summary>
	/// In mode 0 the callback gets the button number, in modes 1 and 2 the input text, and in mode
	/// 3 the slider value. The value also picks the m_Mode controller page.
	/// </summary>
	private int mode;
	private int minlenght;
	/// <summary>
	/// Set just before Close so that OnHide can tell a button press from any other dismissal.
	/// </summary>
	private bool clicked;
	private Action<string> act;
	private Func<float, string> sliderDesc;

	protected override void OnInit()
	{
		UIInfo = UI_WindowMessage.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;
		// Button data is read by __clickMainBnt: 1 marks the two confirm buttons, 2 the other
		// choice.
		UIInfo.m_n27.data = 1;
		UIInfo.m_n30.data = 1;
		UIInfo.m_n31.data = 2;
		UIInfo.m_n27.onClick.Add(__clickMainBnt);
		UIInfo.m_n30.onClick.Add(__clickMainBnt);
		UIInfo.m_n31.onClick.Add(__clickMainBnt);
		UIInfo.m_input.m_title.inputTextField.ValidateJumpTab = false;
		Center();
	}

	public static Wnd_Message Show(string promptText, int bnt = 0, Action<string> act = null, bool modal = false, string title = null, int mode = 0, int minlenght = 0, string txt = "")
	{
		Wnd_Message wnd_Message = new Wnd_Message();
		wnd_Message.modal = modal;
		wnd_Message.UpdateShow(promptText, bnt, act, title, mode, minlenght, txt);
		return wnd_Message;
	}

	public static Wnd_Message Show(string promptText, MessageShowType bnt, Action<string> act = null, bool modal = false, string title = null, int mode = 0, int minlenght = 0, string txt = "")
	{
		return Show(promptText, (int)bnt, act, modal, title, mode, minlenght, txt);
	}

	public static Wnd_Message ShowSlider(string tit, int bnt = 0, Action<float> act = null, bool modal = false, Func<float, string> Desc = null, float max = 100f)
	{
		Wnd_Message wnd_Message = new Wnd_Message();
		wnd_Message.modal = modal;
		// Slider results arrive as strings and are parsed back. A cancel sends "0" and a dismissal
		// sends null; both end as 0f because TryParse leaves result at zero on failure.
		wnd_Message.UpdateShow(string.Empty, bnt, delegate(string txt)
		{
			float result = 0f;
			float.TryParse(txt, out result);
			act?.Invoke(result);
		}, tit, 3, 0, string.Empty);
		wnd_Message.UIInfo.m_n45.max = max;
		wnd_Message.UIInfo.m_n45.onChanged.Clear();
		if (Desc != null)
		{
			wnd_Message.UIInfo.m_n45.onChanged.Add(() => wnd_Message.UIInfo.m_slidertxt.text = Desc((float)wnd_Message.UIInfo.m_n45.value));
		}
		return wnd_Message;
	}

	public static Wnd_Message ShowSchoolNamed(Action<string, string> act = null, bool changesuff = false)
	{
		Wnd_Message wnd_Message = new Wnd_Message();
		wnd_Message.modal = true;
		wnd_Message.UpdateShow("门派名", 1, delegate(string name)
		{
			// The suffix is read from the suffix button's title, which the selection dialog below
			// overwrites.
			act?.Invoke(name, wnd_Message.UIInfo.m_SuffixBnt.title);
		}, changesuff ? "选择后缀" : "创建门派", 2, 1);
		wnd_Message.UIInfo.m_SuffixBnt.onClick.Clear();
		wnd_Message.UIInfo.m_SuffixBnt.onClick.Add(delegate
		{
			List<string> sufs = ObnoVo.SchoolMgr.Instance.GetSuffixs();
			Wnd_SelectCommon.Instance.Select(sufs, delegate(List<int> select)
			{
				if (select != null)
				{
					wnd_Message.UIInfo.m_SuffixBnt.title = sufs[select[0]];
				}
			}, 0, 1, null, null, null, null, "请选择", null);
		});
		if (changesuff)
		{
			// When only the suffix changes, the current prefix is shown and the field is locked.
			wnd_Message.UIInfo.m_input.text = ObnoVo.SchoolMgr.Instance.Prefix;
			wnd_Message.UIInfo.m_input.enabled = false;
		}
		wnd_Message.SetInputRestrict("^[一-龥]*$");
		return wnd_Message;
	}

	public void SetInputRestrict(string name)
	{
		UIInfo.m_input.m_title.asTextInput.restrict = name;
	}

	public void SetInputLength(int l)
	{
		UIInfo.m_input.m_title.asTextInput.maxLength = l;
	}

	private void __clickMainBnt(EventContext context)
	{
		if (act != null)
		{
			GObject gObject = context.sender as GObject;
			int num = (int)gObject.data;
			if (mode == 0)
			{
				// In mode 0, pressing m_n27 sends "1" and pressing m_n31 sends "2".
				act(num.ToString());
			}
			else if (mode == 3)
			{
				if (num == 1)
				{
					act(UIInfo.m_n45.value.ToString());
				}
				else
				{
					act("0");
				}
			}
			else if (num == 1)
			{
				// Input modes report text only for the confirm buttons. The other button sends
				// nothing but still counts as a click, so no null follows.
				act(UIInfo.m_input.text);
			}
		}
		clicked = true;
		Close();
	}

	public void UpdateShow(string pt, int b = 0, Action<string> a = null, string tt = null, int m = 0, int ml = 0, string t = "", string tip = null)
	{
		txt = t;
		promptText = pt;
		title = tt;
		bnt = b;
		act = a;
		mode = m;
		minlenght = ml;
		ShowOrUpdate();
		UIInfo.m_tip.visible = !string.IsNullOrEmpty(tip);
		UIInfo.m_n55.text = tip;
	}

	protected override void OnUpdate()
	{
		if (mode == 1 || mode == 2)
		{
			// Keeps the confirm buttons disabled until the text is long enough. With minlenght 1,
			// an empty field cannot be confirmed.
			bool flag = UIInfo.m_input.text.Length >= minlenght;
			UIInfo.m_n27.enabled = flag;
			UIInfo.m_n30.enabled = flag;
		}
		base.OnUpdate();
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		UIInfo.m_tip.visible = false;
		clicked = false;
		if (bnt > 0)
		{
			closeButton = UIInfo.m_frame.m_n5;
		}
		else
		{
			closeButton = null;
		}
		UIInfo.m_input.enabled = true;
		UIInfo.m_n27.enabled = true;
		UIInfo.m_n30.enabled = true;
		UIInfo.m_Mode.selectedIndex = mode;
		UIInfo.m_Btn.selectedIndex = bnt;
		UIInfo.m_frame.m_hasClose.selectedIndex = ((bnt == 2) ? 1 : 0);
		UIInfo.m_input.m_title.promptText = promptText;
		if (!string.IsNullOrEmpty(txt))
		{
			UIInfo.m_text.text = GameDefine.GetFixedStory(null, txt);
		}
		else
		{
			UIInfo.m_text.text = GameDefine.GetFixedStory(null, promptText);
		}
		UIInfo.m_input.text = txt;
		if (!string.IsNullOrEmpty(title))
		{
			UIInfo.m_frame.text = title;
		}
		else
		{
			UIInfo.m_frame.text = "消息";
		}
	}

	/// <summary>
	/// Each window is used once: after hiding, its content pane and then the window itself are
	/// disposed.
	/// </summary>
	public void Close()
	{
		Hide();
		UIInfo.Dispose();
		Dispose();
	}

	protected override void OnHide()
	{
		if (!clicked && act != null)
		{
			act(null);
		}
	}
}
