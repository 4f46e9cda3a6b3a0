/*
 * Shows a modal picture window that is resized to fill the screen each time it opens; a click
 * anywhere on its content pane hides it again.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_PicMsg : Window
{
	public static Wnd_PicMsg Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_PicMsg>();
		}
	}

	protected override void OnInit()
	{
		this.UIInfo = UI_WindowShowPic.CreateInstance();
		base.contentPane = this.UIInfo;
		this.UIInfo.opaque = false;
		this.modal = true;
		this.UIInfo.onClick.Add(delegate()
		{
			this.Hide();
		});
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		base.MakeFullScreen();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	protected override void OnHide()
	{
	}

	private UI_WindowShowPic UIInfo;
}
