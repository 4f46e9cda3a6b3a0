/*
 * Runs the starting-party screen. It lists the NPCs held by a NpcRandomMechine, lets the player
 * reroll or hand-enter each one, and shows a 3D preview and property panel for the selected NPC.
 * On confirmation it assigns starting jobs and hides. InitData fills the list and makes the first
 * NPC the lead; rerolls and name changes go through the machine, then refresh the skill maxima,
 * the panel and the list through UpdateHead. Slot changes reported by NpcSlotChanged events are
 * applied at once, or buffered in newslot during a reroll and applied afterwards by ClearNpcSolt.
 * Showing pauses the game, locks input and shortens the camera's far plane; hiding undoes these
 * and destroys the preview.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_NpcGentrate : Window
{
	private UI_NpcGenerate UIInfo;

	private UI_NpcPropertyPanel PPanel;

	private Dictionary<int, string[]> Names = new Dictionary<int, string[]>();

	private Dictionary<int, int> Sexs = new Dictionary<int, int>();

	private Dictionary<g_emNpcSkillType, float> NpcsMaxSkillScore = new Dictionary<g_emNpcSkillType, float>();

	public NpcRandomMechine Mechine;

	private Panel_NpcPropertyPanel NpcPropertyPanel;

	private NpcView ModView;

	private Npc lastnpc;

	private bool pause;

	public bool Frist;

	/// <summary>
	/// Characters trimmed from hand-entered name parts.
	/// </summary>
	private char[] cs = new char[3]
	{
		'\n',
		'\0',
		'\t'
	};

	/// <summary>
	/// Skill-linked jobs that EnterGame hands out by skill score.
	/// </summary>
	private List<g_emBehaviourWorkKind> NeedFix = new List<g_emBehaviourWorkKind>
	{
		g_emBehaviourWorkKind.Build,
		g_emBehaviourWorkKind.Cooking,
		g_emBehaviourWorkKind.Mine,
		g_emBehaviourWorkKind.Hunting,
		g_emBehaviourWorkKind.Plant,
		g_emBehaviourWorkKind.Sew,
		g_emBehaviourWorkKind.Smithing,
		g_emBehaviourWorkKind.Treat
	};

	/// <summary>
	/// Jobs given to whoever already holds the fewest jobs, regardless of skill.
	/// </summary>
	private List<g_emBehaviourWorkKind> NeedFix2 = new List<g_emBehaviourWorkKind>
	{
		g_emBehaviourWorkKind.Cutoff
	};

	/// <summary>
	/// Countdown in seconds before the 3D preview is rebuilt. The tiny start value makes the first
	/// OnUpdate rebuild it almost at once.
	/// </summary>
	private float updateMod = 0.001f;

	/// <summary>
	/// True while the machine rerolls an NPC, so slot-change events go into newslot instead of
	/// being applied.
	/// </summary>
	private bool randoming;

	/// <summary>
	/// Net slot change collected during a reroll, applied and reset by ClearNpcSolt.
	/// </summary>
	private int newslot;

	public static Wnd_NpcGentrate Instance => UILogicMgr.GetWindow<Wnd_NpcGentrate>();

	protected override void OnInit()
	{
		UIInfo = UI_NpcGenerate.CreateInstance();
		contentPane = UIInfo;
		UIInfo.m_n67.onClickItem.Add(__clickSelectIndex);
		UIInfo.m_entergame.onClick.Add(__clickOK);
		UIInfo.m_back.onClick.Add(delegate
		{
			MapCamera.Instance.CloseCamaeras();
			GameWatch.Instance.Back2Menu();
		});
		NpcPropertyPanel = new Panel_NpcPropertyPanel(UIInfo.m_PropertyPanel);
		UIInfo.m_PropertyPanel.m_n48.onClick.Add(__clickRandom);
		UIInfo.m_PropertyPanel.m_Mode.SetSelectedIndex(0);
		UIInfo.m_PropertyPanel.m_n78.onClick.Add(__clickInputNpc);
		UIInfo.m_PropertyPanel.m_n76.onClick.Add(SetName);
		UIInfo.m_PropertyPanel.m_mod.texture = new NTexture(RenderPool.Instance.NpcViewTex);
		modal = true;
		MakeFullScreen();
	}

	private void UpdateNpcsMaxSkillScore()
	{
		NpcsMaxSkillScore.Clear();
		// Walks every skill type from Fight through DanQi in enum order. For each one it keeps the
		// highest evaluated score across the party, never below 0, and then hands the maxima to
		// the property panel.
		for (g_emNpcSkillType g_emNpcSkillType = g_emNpcSkillType.Fight; g_emNpcSkillType <= g_emNpcSkillType.DanQi; g_emNpcSkillType = (g_emNpcSkillType)((int)(g_emNpcSkillType + 1)))
		{
			float num = 0f;
			Npc[] npcs = Mechine.npcs;
			foreach (Npc npc in npcs)
			{
				float x = npc.PropertyMgr.SkillData.GetSkillEvaluate(g_emNpcSkillType).x;
				if (x > num)
				{
					num = x;
				}
			}
			NpcsMaxSkillScore[g_emNpcSkillType] = num;
		}
		NpcPropertyPanel.SetUpdateNpcsMaxSkillScore(NpcsMaxSkillScore);
	}

	private void OnSexChange()
	{
	}

	private void OnNameChange()
	{
	}

	private void SetName()
	{
		// NPCs flagged ComeNpc keep their name.
		if (Mechine.npcs[UIInfo.m_n67.selectedIndex].ComeNpc)
		{
			Wnd_Message.Show("轮回者不能改变姓名。", 1, null, true);
		}
		else
		{
			Wnd_InputNpc.Instance.InputName(delegate(string f, string l, string n, g_emNpcSex sex)
			{
				int selectedIndex = UIInfo.m_n67.selectedIndex;
				Npc[] npcs = Mechine.npcs;
				foreach (Npc npc in npcs)
				{
					// A name clash counts only against other NPCs, so the selected NPC may keep
					// its own name.
					if (npc.PropertyMgr.PrefixName == f && npc.PropertyMgr.SuffixName == l && npc != Mechine.npcs[selectedIndex])
					{
						Wnd_Message.Show("这个姓名已经存在了", 1, null, true);
						return;
					}
				}
				if (GameUlt.WordCheck(f + l))
				{
					Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1, null, true);
				}
				else
				{
					Mechine.npcs[selectedIndex].PropertyMgr.ChangeName(f, l);
					Mechine.npcs[selectedIndex].SetName();
					NpcPropertyPanel.UpdateData(Mechine.npcs[selectedIndex]);
					// Passing false skips the preview reload, since only the name changed.
					UpdateHead(false);
				}
			}, Mechine.npcs[UIInfo.m_n67.selectedIndex].PropertyMgr.PrefixName, Mechine.npcs[UIInfo.m_n67.selectedIndex].PropertyMgr.SuffixName);
		}
	}

	private void __clickInputNpc()
	{
		if (GameWatch.Instance.NewbeeMode)
		{
			Wnd_Message.Show("新人模式下不能改变角色，请直接进入游戏。", 1, null, true);
		}
		else
		{
			Wnd_InputNpc.Instance.Show(delegate(string f, string l, string n, g_emNpcSex sex)
			{
				f = f.Trim(cs);
				l = l.Trim(cs);
				int selectedIndex = UIInfo.m_n67.selectedIndex;
				Npc[] npcs = Mechine.npcs;
				foreach (Npc npc in npcs)
				{
					if (npc.PropertyMgr.PrefixName == f && npc.PropertyMgr.SuffixName == l && npc != Mechine.npcs[selectedIndex])
					{
						Wnd_Message.Show("这个姓名已经存在了", 1, null, true);
						return;
					}
				}
				if (GameUlt.WordCheck(f + l))
				{
					Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1, null, true);
				}
				else
				{
					// The seed is the hash of the name parts, nick and sex with control characters
					// removed, so identical entries give the same seed within a run.
					string text = f + l + n + sex;
					text = text.Replace("\n", string.Empty);
					text = text.Replace("\0", string.Empty);
					text = text.Replace("\t", string.Empty);
					// Rerolling the lead first shrinks the party to three slots. Any slot change
					// the roll causes is buffered and applied right after.
					if (selectedIndex == 0)
					{
						ClearNpcSolt(3);
					}
					randoming = true;
					Npc npc2 = Mechine.RandomNpc(selectedIndex, true, sex, text.GetHashCode(), selectedIndex == 0, f, l, true);
					if (selectedIndex == 0)
					{
						ClearNpcSolt();
					}
					randoming = false;
					npc2.Nick = n;
					// A new lead can change the slot count, so the whole list is rebuilt through
					// RefreshNpcCount. Other slots only refresh the skill maxima, the panel and
					// the heads.
					if (selectedIndex == 0)
					{
						npc2.IsLead = true;
						RefreshNpcCount();
					}
					else
					{
						UpdateNpcsMaxSkillScore();
						NpcPropertyPanel.UpdateData(Mechine.npcs[selectedIndex]);
						UpdateHead();
					}
				}
			});
		}
	}

	/// <summary>
	/// Resizes the machine's slot array to count one slot at a time; for example, five slots with
	/// count 3 gives two RemoveNpcSlot calls. A count of 0 means the current length plus the
	/// buffered newslot, which is then reset.
	/// </summary>
	private void ClearNpcSolt(int count = 0)
	{
		if (count == 0)
		{
			count = Mechine.npcs.Length + newslot;
		}
		int num = count - Mechine.npcs.Length;
		for (int i = 0; i < Mathf.Abs(num); i++)
		{
			if (num > 0)
			{
				Mechine.AddNpcSlot();
			}
			else
			{
				Mechine.RemoveNpcSlot();
			}
		}
		newslot = 0;
	}

	private void EnterGame()
	{
		// Every NPC becomes a Worker and is placed on the map before jobs are assigned.
		for (int i = 0; i < Mechine.npcs.Length; i++)
		{
			Npc npc = Mechine.npcs[i];
			npc.ChangeRank(g_emNpcRank.Worker, true, false, true);
		}
		Mechine.PutDownAllNpc();
		// First pass: for each skill-linked job, find the allowed NPC with the highest skill score
		// and group, per NPC ID, the jobs it tops.
		Dictionary<int, List<g_emBehaviourWorkKind>> dictionary = new Dictionary<int, List<g_emBehaviourWorkKind>>();
		for (int j = 0; j < NeedFix.Count; j++)
		{
			g_emBehaviourWorkKind g_emBehaviourWorkKind = NeedFix[j];
			if (GameDefine.BehaviourLinkSkill.ContainsKey(g_emBehaviourWorkKind))
			{
				Npc npc2 = null;
				float num = -100f;
				g_emNpcSkillType key = GameDefine.BehaviourLinkSkill[g_emBehaviourWorkKind];
				for (int k = 0; k < Mechine.npcs.Length; k++)
				{
					Npc npc3 = Mechine.npcs[k];
					NpcSkillData.NpcSkillUnit skill = npc3.PropertyMgr.SkillData.GetSkill(key);
					if (!skill.Ban && !npc3.PropertyMgr.IsJobBan(g_emBehaviourWorkKind))
					{
						float x = npc3.PropertyMgr.SkillData.GetSkillEvaluate(key).x;
						if (x > num)
						{
							npc2 = npc3;
							num = x;
						}
					}
				}
				if (npc2 != null)
				{
					if (dictionary.ContainsKey(npc2.ID))
					{
						dictionary[npc2.ID].Add(g_emBehaviourWorkKind);
					}
					else
					{
						dictionary[npc2.ID] = new List<g_emBehaviourWorkKind>
						{
							g_emBehaviourWorkKind
						};
					}
				}
			}
		}
		// Second pass: every NPC's flag for the job is cleared first. The job then goes to the
		// best score of skill evaluation plus three times Love plus a random value from -10 to 10.
		// dictionary2 counts the jobs actually given.
		Dictionary<int, int> dictionary2 = new Dictionary<int, int>();
		for (int l = 0; l < NeedFix.Count; l++)
		{
			g_emBehaviourWorkKind g_emBehaviourWorkKind2 = NeedFix[l];
			if (GameDefine.BehaviourLinkSkill.ContainsKey(g_emBehaviourWorkKind2))
			{
				Npc npc4 = null;
				float num2 = -100f;
				g_emNpcSkillType key2 = GameDefine.BehaviourLinkSkill[g_emBehaviourWorkKind2];
				for (int m = 0; m < Mechine.npcs.Length; m++)
				{
					Npc npc5 = Mechine.npcs[m];
					npc5.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind2, false);
					NpcSkillData.NpcSkillUnit skill2 = npc5.PropertyMgr.SkillData.GetSkill(key2);
					if (skill2.Ban || npc5.PropertyMgr.IsJobBan(g_emBehaviourWorkKind2))
					{
						continue;
					}
					float num3 = npc5.PropertyMgr.SkillData.GetSkillEvaluate(key2).x + skill2.Love * 3f + (float)ObnoVo.World.RandomRange(-10, 10);
					if (dictionary.TryGetValue(npc5.ID, out var value) && !value.Contains(g_emBehaviourWorkKind2))
					{
						// An NPC that topped other jobs loses 5 points for each one beyond three.
						// For example, topping five jobs that do not include this one costs
						// (5-3)*5 = 10.
						num3 -= (float)Mathf.Max(0, value.Count - 3) * 5f;
					}
					if (num3 > num2)
					{
						npc4 = npc5;
						num2 = num3;
					}
				}
				if (npc4 != null)
				{
					npc4.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind2, true);
					if (dictionary2.ContainsKey(npc4.ID))
					{
						dictionary2[npc4.ID]++;
					}
					else
					{
						dictionary2[npc4.ID] = 1;
					}
				}
			}
		}
		// Last pass: each NeedFix2 job goes to the allowed NPC with the lowest count in
		// dictionary2, with 999 used for NPCs missing from it. The strict less-than keeps the
		// earliest NPC on ties.
		foreach (g_emBehaviourWorkKind item in NeedFix2)
		{
			Npc npc6 = null;
			int num4 = 999;
			for (int n = 0; n < Mechine.npcs.Length; n++)
			{
				Npc npc7 = Mechine.npcs[n];
				npc7.JobEngine.ChangeBehaviourEnable(item, false);
				if (!npc7.PropertyMgr.IsJobBan(item))
				{
					int value2 = 999;
					if (dictionary2.ContainsKey(npc7.ID))
					{
						value2 = dictionary2[npc7.ID];
					}
					if (value2 < num4)
					{
						npc6 = npc7;
						num4 = value2;
					}
				}
			}
			if (npc6 != null)
			{
				npc6.JobEngine.ChangeBehaviourEnable(item, true);
				if (dictionary2.ContainsKey(npc6.ID))
				{
					dictionary2[npc6.ID]++;
				}
				else
				{
					dictionary2[npc6.ID] = 1;
				}
			}
		}
		// Frist comes from the first show argument and decides whether the world is told the
		// player is ready.
		if (Frist)
		{
			World.Instance.PlayerReady();
		}
		Resources.UnloadUnusedAssets();
		Hide();
	}

	public void __clickOK(EventContext context)
	{
		// OnUpdate shows m_NeedEPoint while the lead has no experiences. The player must confirm
		// with the "1" answer of the two-button dialog.
		if (UIInfo.m_NeedEPoint.visible)
		{
			Wnd_Message.Show("主要角色未选择经历,确定要直接进入游戏吗？", 2, delegate(string rs)
			{
				if (rs == "1")
				{
					EnterGame2();
				}
			}, true);
		}
		else
		{
			EnterGame2();
		}
	}

	private void EnterGame2()
	{
		string text = string.Empty;
		// For players with NewCount up to 3, a party smaller than two or larger than four asks for
		// confirmation first.
		if (GlobleDataMgr.Instance.NewCount <= 3)
		{
			if (Mechine.npcs.Length < 2)
			{
				text = "初始人员偏少，可能会因为人手的不足带来生存的压力。";
			}
			if (Mechine.npcs.Length > 4)
			{
				text = "初始人员偏多，可能会因为物资不够而带来生存的压力。";
			}
		}
		if (text != string.Empty)
		{
			Wnd_Message.Show(text + "\n因为你尚未完全熟悉游戏,建议使用二到四人开局。\n要直接进入吗？", 2, delegate(string rs)
			{
				if (rs == "1")
				{
					EnterGame();
				}
			}, true);
		}
		else
		{
			EnterGame();
		}
	}

	public void RefreshNpcCount()
	{
		InitData(Mechine);
	}

	public void InitData(NpcRandomMechine mechine)
	{
		Mechine = mechine;
		if (GameWatch.Instance.NewbeeMode)
		{
			// Newbee mode replaces the first four slots with fixed NPCs. Each row gives sex,
			// prefix and suffix, and the seed is hashed from them as with manual input.
			for (int i = 0; i < 4; i++)
			{
				randoming = true;
				string[] array = GameDefine.NewbeeNpcs[i];
				string text = array[1];
				string text2 = array[2];
				g_emNpcSex g_emNpcSex = (g_emNpcSex)int.Parse(array[0]);
				string text3 = text + text2 + g_emNpcSex;
				text3 = text3.Replace("\n", string.Empty);
				text3 = text3.Replace("\0", string.Empty);
				text3 = text3.Replace("\t", string.Empty);
				Npc npc = Mechine.RandomNpc(i, true, (g_emNpcSex)int.Parse(array[0]), text3.GetHashCode(), i == 0, array[1], array[2], true);
				randoming = false;
				if (i == 0)
				{
					// After the lead is rolled, the party is forced to exactly four slots.
					ClearNpcSolt(4);
				}
				if (i == 0)
				{
					npc.IsLead = true;
				}
			}
		}
		// Rebuilds the list buttons from the machine, marks slot 0 as lead and selects it.
		UIInfo.m_n67.RemoveChildrenToPool();
		for (int j = 0; j < Mechine.npcs.Length; j++)
		{
			GObject gObject = UIInfo.m_n67.AddItemFromPool();
			gObject.asButton.title = Mechine.npcs[j].GetName();
			if (j == 0)
			{
				Mechine.npcs[j].IsLead = true;
			}
		}
		UIInfo.m_n67.selectedIndex = 0;
		UpdateHead();
		UpdateNpcsMaxSkillScore();
		NpcPropertyPanel.UpdateData(Mechine.npcs[0]);
	}

	/// <summary>
	/// Refreshes every list button's title, lead marker and tooltip. Passing mod as true also shows
	/// the loading marker and schedules a preview rebuild 0.2 s later through OnUpdate.
	/// </summary>
	private void UpdateHead(bool mod = true)
	{
		Npc npc = Mechine.npcs[UIInfo.m_n67.selectedIndex];
		if (mod)
		{
			updateMod = 0.2f;
			UIInfo.m_loading.visible = true;
		}
		for (int i = 0; i < Mechine.npcs.Length; i++)
		{
			UI_WndBnt_NpcGenerate uI_WndBnt_NpcGenerate = UIInfo.m_n67.GetChildAt(i) as UI_WndBnt_NpcGenerate;
			Npc npc2 = Mechine.npcs[i];
			uI_WndBnt_NpcGenerate.title = npc2.Name;
			uI_WndBnt_NpcGenerate.m_Mode.selectedIndex = (npc2.IsLead ? 1 : 0);
			// Each tooltip describes the relation from the selected NPC to that button's NPC.
			NpcRelation.NpcRelationData relationData = npc.PropertyMgr.RelationData.GetRelationData(npc2);
			if (relationData != null)
			{
				float num = 0f;
				string text = string.Empty;
				foreach (KeyValuePair<string, List<NpcRelation.NpcRelationData.FavourLable>> favourLable in relationData.FavourLables)
				{
					for (int j = 0; j < favourLable.Value.Count; j++)
					{
						NpcRelation.NpcRelationData.FavourLable favourLable2 = favourLable.Value[j];
						// GetRealDef receives the running total of earlier nonzero values; for
						// example, after a +5 label the next one is resolved with 5. Positive
						// values are printed with a plus sign.
						NpcFavourDef realDef = favourLable2.def.GetRealDef(num);
						if (realDef.Value != 0)
						{
							num += (float)realDef.Value;
							text += $"[{GameDefine.GetFixedStory(npc, realDef.DisplayName, npc2, favourLable2.ExTxt)}] {((realDef.Value > 0) ? "+" : string.Empty)}{realDef.Value}\n";
						}
					}
				}
				text = $"{npc.GetName()}与{npc2.GetName()}感情基础\n{text}";
				uI_WndBnt_NpcGenerate.tooltips = text;
			}
			else
			{
				uI_WndBnt_NpcGenerate.tooltips = string.Empty;
			}
		}
	}

	/// <summary>
	/// Creates the preview rig from the NpcShow resource only once. Its camera renders into the
	/// texture that OnInit gave to m_mod. The model is then hidden and flagged for an update, and
	/// OnRenderFinished shows it again.
	/// </summary>
	private void UpdateMod(int index)
	{
		Npc npc = Mechine.npcs[index];
		if (ModView == null)
		{
			GameObject gameObject = Resources.Load("NpcShow") as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.transform.localPosition = Vector3.zero;
			gameObject2.transform.localScale = Vector3.one;
			Camera componentInChildren = gameObject2.GetComponentInChildren<Camera>();
			componentInChildren.targetTexture = RenderPool.Instance.NpcViewTex;
			ModView = gameObject2.AddComponent<NpcView>();
			ModView.OnRenderFinished += OnRenderFinished;
			ModView.JustShow = true;
			ModView.RotHandle = ModView.transform;
			ModView.ShadowHandle = ModView.transform;
			ModView.SetLayer(10);
		}
		ModView.SetVisable(b: false);
		ModView.transform.localScale = Vector3.one * npc.Scale;
		ModView.npc = npc;
		ModView.needUpdateMod = true;
		// The panel's door animation plays in reverse while loading and forward again in
		// OnRenderFinished.
		NpcPropertyPanel.PlayDoorAni(reverse: true);
	}

	private void OnRenderFinished()
	{
		ModView.SetVisable(b: true);
		// The animator float IsF is 1 for female NPCs and 0 otherwise.
		int isfloat = (ModView.npc.GetLogicSex() == g_emNpcSex.Female) ? 1 : 0;
		ModView.DoPlayAnimation("Idle", 0f);
		ModView.SetAniFloat("IsF", isfloat);
		ModView.skinrender.sharedMaterial.color = Color.white;
		UIInfo.m_loading.visible = false;
		NpcPropertyPanel.PlayDoorAni(reverse: false);
	}

	private void __clickSelectIndex(EventContext context)
	{
		GButton gButton = (GButton)context.data;
		// The clicked button's position in the list gives the NPC index.
		int childIndex = UIInfo.m_n67.GetChildIndex(gButton);
		NpcPropertyPanel.UpdateData(Mechine.npcs[childIndex]);
		UpdateHead();
	}

	private void __clickRandom(EventContext context)
	{
		if (GameWatch.Instance.NewbeeMode)
		{
			Wnd_Message.Show("新人模式下不能改变角色，请直接开始游戏。", 1, null, true);
			return;
		}
		int selectedIndex = UIInfo.m_n67.selectedIndex;
		RandomNpc(selectedIndex);
	}

	public void RandomNpc(int index)
	{
		// Uses the same slot handling as manual input, with no chosen sex and seed 0: shrink to
		// three slots for the lead, buffer slot events while rolling, then apply them.
		if (index == 0)
		{
			ClearNpcSolt(3);
		}
		randoming = true;
		Npc npc = Mechine.RandomNpc(index, true, g_emNpcSex.None, 0, false, null, null, false);
		randoming = false;
		if (index == 0)
		{
			ClearNpcSolt();
		}
		if (index == 0)
		{
			npc.IsLead = true;
		}
		if (index == 0)
		{
			RefreshNpcCount();
		}
		UpdateNpcsMaxSkillScore();
		NpcPropertyPanel.UpdateData(Mechine.npcs[index]);
		UpdateHead();
	}

	protected override void OnHide()
	{
		// Undoes the setup from OnShowUpdate. It unhooks and destroys the preview, resumes the
		// game only if this window paused it, unlocks input, drops the slot event and restores the
		// camera's far plane to 1000.
		if (ModView != null)
		{
			ModView.OnRenderFinished -= OnRenderFinished;
			UnityEngine.Object.Destroy(ModView.gameObject);
			ModView = null;
		}
		if (pause)
		{
			MainManager.Instance.Play(0f, true);
			pause = false;
		}
		if (TeachExMgr.Instance != null)
		{
			TeachExMgr.Instance.UnLockInput();
		}
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcSlotChanged, OnNpcSlotChanged);
		if (MapCamera.Instance != null)
		{
			MapCamera.Instance.MainCamera.farClipPlane = 1000f;
		}
		base.OnHide();
	}

	protected override void OnShown(params object[] objs)
	{
		base.OnShown(objs);
		BringToFront();
	}

	protected override void OnUpdate()
	{
		// Counts down the delay set by UpdateHead and rebuilds the model for the selected NPC once
		// it reaches zero.
		if (updateMod > 0f)
		{
			updateMod -= Time.deltaTime;
			if (updateMod <= 0f)
			{
				updateMod = 0f;
				UpdateMod(UIInfo.m_n67.selectedIndex);
			}
		}
		UIInfo.m_NeedEPoint.visible = (Mechine.npcs[0].PropertyMgr.ExperienceList.Count == 0);
		base.OnUpdate();
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		base.OnShowUpdate(objs);
		Names.Clear();
		Sexs.Clear();
		Frist = false;
		// An optional first argument sets Frist; otherwise it stays false.
		if (objs.Length > 0)
		{
			Frist = (bool)objs[0];
		}
		// The pause flag prevents a second pause and tells OnHide whether to resume.
		if (!pause)
		{
			MainManager.Instance.Pause(true);
			pause = true;
		}
		TeachExMgr.Instance.LockInput();
		MapCamera.Instance.MainCamera.farClipPlane = 0.31f;
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcSlotChanged, OnNpcSlotChanged);
	}

	private void OnNpcSlotChanged(Thing t, object[] objs)
	{
		// objs[0] is a signed slot delta. For example, -2 removes two slots at once, or is added
		// to newslot while a reroll runs.
		int num = (int)objs[0];
		if (randoming)
		{
			newslot += num;
			return;
		}
		for (int i = 0; i < Mathf.Abs(num); i++)
		{
			if (num > 0)
			{
				Mechine.AddNpcSlot();
			}
			else
			{
				Mechine.RemoveNpcSlot();
			}
		}
	}
}
