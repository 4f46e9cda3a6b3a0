/*
 * Builds a printable character card. Clicking m_n13 opens Wnd_InputNpc, and its callback runs
 * UpdateData and then Make, so the card is filled before the capture starts. UpdateData generates
 * a random human NPC from the entered strings and sex, then fills the card's text, feature list
 * and two StarofDavid charts. It also stamps the card with a number from a persisted counter. Make
 * then captures a fixed screen region to a PNG and opens it in Paint.
 */
using FairyGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_PaintPage : Window
{
	public static Wnd_PaintPage Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_PaintPage>();
		}
	}

	protected override void OnInit()
	{
		this.UIInfo = UI_Wnd_PaintPage.CreateInstance();
		base.contentPane = this.UIInfo;
		this.UIInfo.opaque = false;
		this.modal = true;
		this.UIInfo.m_n13.onClick.Add(delegate()
		{
			Wnd_InputNpc.Instance.Show(delegate(string s, string p, string n, g_emNpcSex sex)
			{
				this.UpdateData(s, p, sex);
				this.Make();
			});
		});
		// The card counter survives restarts in PlayerPrefs under MID, and starts at 291000 when
		// nothing was stored yet.
		this.mId = PlayerPrefs.GetInt("MID", 291000);
	}

	private void AddID()
	{
		this.mId++;
		PlayerPrefs.SetInt("MID", this.mId);
	}

	private void Make()
	{
		// The region is laid out for a 1440-pixel-wide screen and scaled by the real width; at
		// 1920 wide d is about 1.333, giving roughly 1365 by 961 pixels from the origin.
		Rect rect = new Rect(0f, 0f, 1024f, 721f);
		float d = (float)Screen.width / 1440f;
		rect.width *= d;
		rect.height *= d;
		rect.y = 0f;
		KLog.Dbg("{0},{1},{2},{3}", new object[]
		{
			rect.x,
			rect.y,
			rect.width,
			rect.height
		});
		// The PNG is named from the NPC's name plus its sex value, with newlines, nulls and tabs
		// removed, and written relative to the working directory.
		string text = this.npc.GetName() + this.npc.Sex;
		text = text.Replace("\n", string.Empty);
		text = text.Replace("\0", string.Empty);
		text = text.Replace("\t", string.Empty);
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		string text2 = "E:/";
		if (commandLineArgs != null && commandLineArgs.Length > 0)
		{
			text2 = commandLineArgs[0];
		}
		GameWatch.Instance.StartCoroutine(this.ScreenShoot(string.Format("{0}.png", text, text2), rect));
	}

	private IEnumerator ScreenShoot(string filePath, Rect rect)
	{
		// m_n31 is hidden before waiting for the frame to finish, so it is absent from the pixels
		// read, and it is shown again once Paint has been launched.
		this.UIInfo.m_n31.visible = false;
		yield return new WaitForEndOfFrame();
		Texture2D texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		// ReadPixels copies from the frame just rendered, which is why the coroutine first waits
		// for WaitForEndOfFrame.
		texture.ReadPixels(rect, 0, 0);
		yield return 0;
		byte[] bytes = texture.EncodeToPNG();
		File.WriteAllBytes(filePath, bytes);
		UnityEngine.Object.Destroy(texture);
		yield return new WaitForEndOfFrame();
		// With m_n32 selected, Paint gets the /pt switch to print the file; otherwise it only
		// opens it.
		if (this.UIInfo.m_n32.selected)
		{
			Process.Start("mspaint.exe", string.Format(" /pt \"{0}\"", filePath));
		}
		else
		{
			Process.Start("mspaint.exe", string.Format(" \"{0}\"", filePath));
		}
		this.UIInfo.m_n31.visible = true;
		yield break;
	}

	private void ShowSODUnder(GGraph gp, float[] values)
	{
		// The chart is created once and reused; each call only rewraps it and feeds it new values.
		if (this.SoDObjUnder == null)
		{
			this.SoDObjUnder = StarofDavid.NewView(new Color32(byte.MaxValue, 142, 0, 200), 1f);
			this.SoDObjUnder.transform.localPosition = Vector3.zero;
			this.SoDObjUnder.transform.localScale = Vector3.one * 70f;
		}
		if (this.wrapperunder != null)
		{
			// Clearing wrapTarget before Dispose keeps the reused chart object from being torn
			// down along with the old wrapper.
			this.wrapperunder.wrapTarget = null;
			this.wrapperunder.Dispose();
		}
		this.wrapperunder = new GoWrapper(this.SoDObjUnder.gameObject);
		gp.SetNativeObject(this.wrapperunder);
		this.SoDObjUnder.UpdateData(values, null);
	}

	private void ShowSODNpc(GGraph gp, float[] values)
	{
		// A null array hides the NPC chart instead of drawing it.
		if (values == null)
		{
			if (this.SoDObjNpc != null)
			{
				this.SoDObjNpc.gameObject.SetActive(false);
			}
			return;
		}
		if (this.SoDObjNpc == null)
		{
			this.SoDObjNpc = StarofDavid.NewView(new Color32(112, 201, 202, 170), 1f);
			this.SoDObjNpc.transform.localPosition = Vector3.zero;
			this.SoDObjNpc.transform.localScale = Vector3.one * 70f;
		}
		if (this.wrappernpc != null)
		{
			this.wrappernpc.wrapTarget = null;
			this.wrappernpc.Dispose();
		}
		this.SoDObjNpc.gameObject.SetActive(true);
		this.wrappernpc = new GoWrapper(this.SoDObjNpc.gameObject);
		gp.SetNativeObject(this.wrappernpc);
		this.SoDObjNpc.UpdateData(values, null);
	}

	private void UpdateData(string f, string l, g_emNpcSex sex)
	{
		if (this.npc != null)
		{
			ThingMgr.Instance.RemoveThing(this.npc, false, false);
		}
		// The random seed is the hash of the two cleaned input strings and the sex text, so the
		// generated NPC follows from what was typed.
		string text = f + l + sex;
		text = text.Replace("\n", string.Empty);
		text = text.Replace("\0", string.Empty);
		text = text.Replace("\t", string.Empty);
		this.npc = NpcRandomMechine.RandomNpc("Human", sex, text.GetHashCode(), null, f, l, true);
		if (this.npc != null)
		{
			// Each of the five base properties gets a bonus of 2 before any value is shown.
			this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Perception, 2f, 0f);
			this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Physique, 2f, 0f);
			this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Charisma, 2f, 0f);
			this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Intelligence, 2f, 0f);
			this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Luck, 2f, 0f);
			this.UIInfo.m_name.text = this.npc.GetName();
			this.UIInfo.m_sex.text = string.Format("人类({0})", (this.npc.Sex == g_emNpcSex.Female) ? "女性" : "男性");
			this.UIInfo.m_age.text = string.Format("{0:N0}岁(寿元:???)", this.npc.Age);
			this.UIInfo.m_n5.text = string.Format("[color=##FFF92B][{1}][/color]{0}", GameDefine.GetFixedStory(this.npc, this.npc.PropertyMgr.BackStory[0].Desc, null, null, null), this.npc.PropertyMgr.BackStory[0].Name);
			if (this.npc.PropertyMgr.BackStory[1] == null)
			{
				this.UIInfo.m_n7.text = "年龄尚小,暂无历世记录。";
			}
			else
			{
				this.UIInfo.m_n7.text = string.Format("[color=##FFF92B][{1}][/color]{0}", GameDefine.GetFixedStory(this.npc, this.npc.PropertyMgr.BackStory[1].Desc, null, null, null), this.npc.PropertyMgr.BackStory[1].Name);
			}
			// An NPC with no features is given one random feature, so the list is never empty.
			if (this.npc.PropertyMgr.FeatureList.Count == 0)
			{
				this.npc.PropertyMgr.AddFeature(NpcMgr.Instance.FeatureMgr.GetRandomFeature());
			}
			this.UIInfo.m_n4.RemoveChildrenToPool();
			// num is incremented before the check, so the loop stops on the fifth feature and at
			// most four are listed.
			int num = 0;
			foreach (NpcFeatureDef npcFeatureDef in this.npc.PropertyMgr.FeatureList)
			{
				num++;
				if (num == 5)
				{
					break;
				}
				this.UIInfo.m_n4.AddItemFromPool().asLabel.title = npcFeatureDef.DisplayName;
			}
			GongDef gongDef = null;
			List<string> list = PracticeMgr.Instance.GetAllGongName();
			gongDef = PracticeMgr.Instance.GetGongDef(list[World.RandomRange(0, list.Count)]);
			float fiveBaseEfficiency = NpcPractice.GetFiveBaseEfficiency(gongDef, this.npc);
			this.UIInfo.m_n8.text = gongDef.DisplayName;
			this.UIInfo.m_n9.text = gongDef.Desc;
			float[] values = new float[6];
			int[] fiveBaseNeed = gongDef.GetFiveBaseNeed();
			// The underlay chart shows what the GongDef needs: a need of 7 becomes 0.7, a -1
			// becomes the 0.1 floor, and slot 5 is fixed at 0.1.
			for (int i = 0; i < fiveBaseNeed.Length; i++)
			{
				if (fiveBaseNeed[i] == -1)
				{
					values[i] = 0.1f;
				}
				else
				{
					values[i] = fiveBaseNeed[i] / 10f;
				}
			}
			values[5] = 0.1f;
			this.ShowSODUnder(this.UIInfo.m_f1, values);
			// The same array is then refilled with the NPC's base values for indices 0 to 4, each
			// divided by 10, and slot 5 gets Potential times 15 over 100, so a Potential of 2
			// gives 0.3.
			for (int j = 0; j < 5; j++)
			{
				float value = this.npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)j, null);
				values[j] = value / 10f;
			}
			float num2 = this.npc.PropertyMgr.Practice.Potential * 15f;
			values[5] = num2 / 100f;
			this.ShowSODNpc(this.UIInfo.m_f2, values);
			List<Vector2> list2 = new List<Vector2>
			{
				new Vector2(0f, (float)this.npc.PropertyMgr.Perception),
				new Vector2(1f, (float)this.npc.PropertyMgr.Physique),
				new Vector2(2f, (float)this.npc.PropertyMgr.Charisma),
				new Vector2(3f, (float)this.npc.PropertyMgr.Intelligence),
				new Vector2(4f, (float)this.npc.PropertyMgr.Luck)
			};
			// After an ascending sort, list2[0].x is the index of the NPC's lowest property, which
			// picks the matching DescA phrase for the closing text.
			list2.Sort((Vector2 a, Vector2 b) => a.y.CompareTo(b.y));
			this.UIInfo.m_n10.text = string.Format("{0:P0}", fiveBaseEfficiency);
			this.UIInfo.m_n12.text = string.Format("此子虽{0}。今日既于此会，合归天意，当入太一门下，受《{1}》传承。修行多难，望秉持本心，仙路顺遂，今生脱劫。", Wnd_PaintPage.DescA[(int)list2[0].x], gongDef.DisplayName);
			// The card shows the current counter value and only then advances it.
			this.UIInfo.m_n35.text = this.GetBigNum(this.mId);
			this.AddID();
		}
	}

	/// <summary>
	/// Pads mId to seven digits and maps each digit through GameUlt.Num2BigString; 291000 is
	/// handled as the digits 0, 2, 9, 1, 0, 0, 0 in turn.
	/// </summary>
	private string GetBigNum(int i)
	{
		string text = string.Format("{0:D7}", this.mId);
		string text2 = string.Empty;
		foreach (char c in text)
		{
			text2 += GameUlt.Num2BigString(int.Parse(c.ToString()));
		}
		return text2;
	}

	/// <summary>
	/// Renders the stage camera into a temporary RenderTexture, reads region r, writes the PNG to a
	/// fixed path and returns the texture, resetting the camera target and active texture before
	/// destroying the RenderTexture.
	/// </summary>
	private Texture2D CaptureScreenshot2(Rect r)
	{
		RenderTexture renderTexture = new RenderTexture((int)r.width, (int)r.height, 0);
		Camera renderCamera = Stage.inst.GetRenderCamera();
		renderCamera.targetTexture = renderTexture;
		renderCamera.Render();
		RenderTexture.active = renderTexture;
		Texture2D texture2D = new Texture2D((int)r.width, (int)r.height, TextureFormat.RGB24, false);
		texture2D.ReadPixels(r, 0, 0);
		texture2D.Apply();
		renderCamera.targetTexture = null;
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(renderTexture);
		byte[] bytes = texture2D.EncodeToPNG();
		string text = "E:/ScreenShot.png";
		File.WriteAllBytes(text, bytes);
		return texture2D;
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		// Showing the page frees the cursor, hides the main game window and turns off the map
		// camera, so only the card is drawn.
		Cursor.lockState = CursorLockMode.None;
		base.LeftBottom();
		Wnd_GameMain.Instance.Hide();
		MapCamera.Instance.MainCamera.enabled = false;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	protected override void OnHide()
	{
	}

	private UI_Wnd_PaintPage UIInfo;

	private StarofDavid SoDObjUnder;

	private StarofDavid SoDObjNpc;

	private Npc npc;

	private int mId;

	private GoWrapper wrapperunder;

	private GoWrapper wrappernpc;

	/// <summary>
	/// One phrase per base property, in the same 0 to 4 order as the x values in list2.
	/// </summary>
	private static string[] DescA = new string[]
	{
		"神识不甚通明，然而却身具仙缘",
		"根骨不甚稳固，然而却身具仙缘",
		"魅力不甚夺目，然而却身具仙缘",
		"悟性不甚出众，然而却身具仙缘",
		"机缘不甚充足，然而却有宿慧加身"
	};
}
