/*
 * Runs the save dialog. On show it pauses the game once, suggests a timestamp as the name and
 * lists existing saves newest first. The confirm button checks the typed name before calling
 * MainManager.DoSave, asking first when it matches a listed save. Each row can fill the name box
 * or delete its file after confirmation. Hiding resumes the game only if this window paused it.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.IO;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Save : Window
{
	public static Wnd_Save Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_Save>();
		}
	}

	protected override void OnInit()
	{
		this.UIInfo = UI_Wnd_Save.CreateInstance();
		base.contentPane = this.UIInfo;
		this.UIInfo.opaque = false;
		this.modal = true;
		this.closeButton = this.UIInfo.m_frame.m_n5;
		// The pattern rejects backslash, slash, colon, asterisk, question mark, quote, angle
		// brackets, pipe and comma, so names stay usable as file names.
		this.UIInfo.m_input.m_title.restrict = "^[^\\\\/:*?\"<>|,]+$";
		this.UIInfo.m_n3.onClick.Add(delegate()
		{
			string text = this.UIInfo.m_input.text;
			text = text.Trim();
			// The sensitive-word check runs before the empty check, and either failure stops
			// without saving.
			if (GameUlt.WordCheck(text))
			{
				Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1, null, false, null, 0, 0, string.Empty);
				return;
			}
			if (string.IsNullOrEmpty(text))
			{
				Wnd_Message.Show("请输入存档名", 1, null, false, null, 0, 0, string.Empty);
				return;
			}
			// Only names shown in the list count as existing, so AutoSave names never prompt; the
			// save runs only when the reply is "1".
			if (this.names.Contains(text))
			{
				Wnd_Message.Show(string.Format("确定要覆盖存档{0}吗？", text), 2, delegate(string rs)
				{
					if (rs == "1")
					{
						MainManager.Instance.DoSave(text);
					}
				}, true, "存档", 0, 0, string.Empty);
				return;
			}
			MainManager.Instance.DoSave(text);
		});
	}

	private void OnClickDel(EventContext context)
	{
		// The delete button's parent is the row, whose data holds the save name set in
		// UpdateSaveFile.
		GComponent gcomponent = ((GObject)context.sender).parent;
		string text = (string)gcomponent.data;
		string fileName = GFileUtil.LocateFile(string.Format("/saves/{0}.save", text));
		Wnd_Message.Show(string.Format("确定要删除存档{0}吗？这将不可逆转。", text), 2, delegate(string rs)
		{
			if (rs == "1")
			{
				File.Delete(fileName);
				this.UIInfo.m_n2.RemoveChild(gcomponent);
			}
		}, true, null, 0, 0, string.Empty);
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		base.Center();
		// Underscores stand in for colons in the default name, since the input restriction forbids
		// colons.
		this.UIInfo.m_input.text = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
		this.UpdateSaveFile();
		if (!this.pause)
		{
			MainManager.Instance.Pause(true);
			this.pause = true;
		}
	}

	private void UpdateSaveFile()
	{
		string path = GFileUtil.LocateFile("saves");
		// With no saves folder, the method returns before any names or rows are cleared.
		if (!Directory.Exists(path))
		{
			return;
		}
		this.names.Clear();
		FileInfo[] files = new DirectoryInfo(GFileUtil.LocateFile("saves")).GetFiles("*.save", SearchOption.AllDirectories);
		List<FileInfo> list = new List<FileInfo>(files);
		list.Sort((FileInfo a, FileInfo b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
		this.UIInfo.m_n2.RemoveChildrenToPool();
		using (List<FileInfo>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FileInfo a = enumerator.Current;
				// Drops the five-character .save extension, so Slot.save is listed as Slot.
				string file = a.Name.Remove(a.Name.Length - 5);
				if (!file.StartsWith("AutoSave"))
				{
					UI_LoadLable ui_LoadLable = this.UIInfo.m_n2.AddItemFromPool() as UI_LoadLable;
					ui_LoadLable.title = file;
					ui_LoadLable.data = file;
					ui_LoadLable.tooltips = a.LastWriteTime.ToString();
					this.names.Add(file);
					// Pooled rows may still carry a handler from an earlier fill, so onClick is
					// cleared first.
					ui_LoadLable.onClick.Clear();
					ui_LoadLable.onClick.Add(delegate()
					{
						this.UIInfo.m_input.text = file;
					});
					ui_LoadLable.m_n113.onClick.Add(new EventCallback1(this.OnClickDel));
				}
			}
		}
	}

	protected override void OnHide()
	{
		if (this.pause)
		{
			MainManager.Instance.Play(0f, true);
			this.pause = false;
		}
	}

	private UI_Wnd_Save UIInfo;

	private bool pause;

	private List<string> names = new List<string>();
}
