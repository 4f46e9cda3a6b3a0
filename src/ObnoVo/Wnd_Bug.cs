/*
 * A bug-report form. Submit passes the two text fields, the checkbox and the contact field to
 * GameWatch and hides the window; on show, page 1 appears while a submission is still in progress,
 * otherwise the empty form.
 */
using FairyGUI;
using ObnoVo.UI.InGame;

namespace ObnoVo;

public class Wnd_Bug : Window
{
	private UI_WindowBug UIInfo;

	public new static Wnd_Bug Instance => UILogicMgr.GetWindow<Wnd_Bug>();

	private void ClearForm()
	{
		UIInfo.m_n98.text = null;
		UIInfo.m_n97.text = null;
		UIInfo.m_nLIanxi.text = null;
	}

	protected override void OnInit()
	{
		UIInfo = UI_WindowBug.CreateInstance();
		base.contentPane = UIInfo;
		base.closeButton = UIInfo.m_frame.m_n5;
		UIInfo.m_n99.onClick.Add(delegate
		{
			GameWatch.Instance.CreateBugReport(UIInfo.m_n98.text, UIInfo.m_n97.text, UIInfo.m_n100.selected, UIInfo.m_nLIanxi.text);
			Hide();
		});
		Center();
	}

	/// <summary>
	/// Switches back to the form page and empties its fields.
	/// </summary>
	public void FinishSubmitting()
	{
		UIInfo.m_Mode.selectedIndex = 0;
		ClearForm();
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		if (GameWatch.Instance.isSubmitting)
		{
			UIInfo.m_Mode.selectedIndex = 1;
			return;
		}
		UIInfo.m_Mode.selectedIndex = 0;
		ClearForm();
	}

	protected override void OnHide()
	{
	}
}
