/*
 * Runs a modal drawing window in which the player paints a shape, which is then matched against
 * spell sample textures. The result goes back through the callback passed to Show. The game is
 * paused while the window is shown and resumed on hide, and the pause flag makes sure only a pause
 * this window made gets undone. The window lists a blank entry plus the spells the given npc may
 * use. Choosing a spell loads its template into the paint material. Confirming tries three things
 * in order: the chosen spell, then the closest spell found by CheckNearly, then a numeric key
 * taken from a coarse sample of the drawing.
 */
using System;
using FairyGUI;
using UnityEngine;
using Object = System.Object;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_FuPatinter : Window
{
	public static Wnd_FuPatinter Instance => UILogicMgr.GetWindow<Wnd_FuPatinter>();
    UI_WindowPainter UIInfo;

	private string SelectName;
	/// <summary>
	/// Arguments are spell name, score or key, sampled texture, and a flag. The flag is false when
	/// the chosen spell matched or the quick button was used, and true when the result was found by
	/// search or by key.
	/// </summary>
	private Action<string, float, Texture2D, bool> CallBack;

	private Npc npc;
	/// <summary>
	/// Set only by this window's own pause call, so OnHide resumes the game only when this window
	/// paused it.
	/// </summary>
	private bool pause;

	protected override void OnInit()
	{
		UIInfo = UI_WindowPainter.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;
		UIInfo.m_n25.onClickItem.Add(OnSelectGong);
		UIInfo.m_n62.onClick.Add(QuickP);

		UIInfo.m_n51.onClick.Add(() =>
		{
			var rt = MapRender.Instance.PaintPanel.GetPaintMainTexture("Painter");

			// This 32-sized sample is handed to the callback rather than destroyed, unlike the
			// 8-sized sample below.
			var def = CompareTexture.GetSimple(rt, 32);

			if (!string.IsNullOrEmpty(SelectName))
			{
				var compare = CompareTexture.Compare(def,
					PracticeMgr.Instance.GetSpellSimple(SelectName));
				Debug.Log(compare);
				// With a spell chosen, a score of 0.5 succeeds. A score of 0.3 falls through to
				// the key path, because the search block below runs only when no spell was chosen.
				if (compare >= 0.45f)
				{
					CallBack?.Invoke(SelectName, compare, def, false);
					Hide();
					return;
				}
			}

			if (string.IsNullOrEmpty(SelectName))
			{
				// The search result is stored even when it is null. A match here needs a score
				// above 0.7.
				SelectName = CheckNearly(def);
				if (!string.IsNullOrEmpty(SelectName))
				{
					var compare = CompareTexture.Compare(def,
						PracticeMgr.Instance.GetSpellSimple(SelectName));
					CallBack?.Invoke(SelectName, compare, def, true);
					Hide();
					return;
				}
			}

			var small = CompareTexture.GetSimple(rt, 8);
			var key = CompareTexture.GetKey(small);
			UnityEngine.Object.Destroy(small);
			if (CallBack != null)
			{
				// A key of 0 is replaced by a random value, so the callback never gets 0 from this
				// path.
				if (key == 0)
				{
					key = World.RandomRange(1, 4);
				}

				// With no name, the second argument carries the key instead of a similarity score.
				CallBack(null, key, def, true);
			}

			Hide();
		});

		UIInfo.m_n56.onClick.Add(() =>
		{
			MapRender.Instance.PaintPanel.ResetPaint();
        });

		modal = true;
        var g = new GoWrapper(MapRender.Instance.PaintPanel.gameObject);
        UIInfo.m_Center.asGraph.SetNativeObject(g);
        Center();
    }

	public static void Show(Action<string, float, Texture2D, bool> cb, Npc n = null)
	{
		Instance.npc = n;
		Instance.CallBack = cb;
		Instance.ShowOrUpdate();
	}

	private string CheckNearly(Texture2D tex)
	{
		// Spells without a template are skipped. Only scores above 0.7 count, and because the
		// comparison is strict, the first spell found keeps a tie. Returns null when no spell
		// qualifies.
		string name = null;
		float p = 0;
		foreach (var kv in PracticeMgr.Instance.m_mapSpellDefs)
		{
			var def = PracticeMgr.Instance.GetSpellDef(kv.Key);
			if (string.IsNullOrEmpty(def.Template))
			{
				continue;
			}

			var t = CompareTexture.Compare(tex, PracticeMgr.Instance.GetSpellSimple(kv.Key));
			if (t > 0.7f)
			{
				if (t > p)
				{
					p = t;
					name = kv.Key;
				}
			}
		}

		return name;
	}


	private void QuickP()
	{
		// The button is grayed whenever the chosen spell has no positive value, so this path runs
		// only for a spell with a stored value.
		if (UIInfo.m_n62.grayed)
		{
			return;
		}

		CallBack?.Invoke(SelectName, World.Instance.GetFuValue(SelectName) * 1.0f,
			null, false);
		Hide();
    }


	private void OnSelectGong(EventContext context)
	{
		var item = context.data as GObject;
		// The blank entry carries null data, so selecting it clears the template.
		var name = (string)item.data;
		// Clicking the entry already chosen returns early, which leaves the current drawing
		// intact.
		if (SelectName == name)
		{
			return;
		}

		SelectName = name;
		if (string.IsNullOrEmpty(name))
		{
			MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp", null);
			UIInfo.m_n62.grayed = true;
			UIInfo.m_n63.text = null;
		}
		else
		{
			var def = PracticeMgr.Instance.GetSpellDef(name);
			MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp",
				Resources.Load<Texture2D>(def.Template));
			var value = World.Instance.GetFuValue(name);
			if (value > 0)
			{
				UIInfo.m_n62.grayed = false;
                // A value of 0.75 is shown as 75 percent.
                UIInfo.m_n63.text = $"{value:P0}";
			}
			else
			{
				UIInfo.m_n62.grayed = true;
				UIInfo.m_n63.text = null;
			}
		}
		// Any change of selection clears the drawing, so a drawing is always matched against the
		// template it was made over.
		MapRender.Instance.PaintPanel.ResetPaint();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
		// Confirming is possible only once something has been painted.
		UIInfo.m_n51.enabled = MapRender.Instance.PaintPanel.Painted;
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        // Showing again while the window is already open does not pause the game a second time.
        if (!pause)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }

        UIInfo.m_n62.grayed = true;
        UIInfo.m_n63.text = null;

        MapRender.Instance.PaintPanel.ResetPaint();
        MapRender.Instance.PaintPanel.gameObject.SetActive(true);
        MapRender.Instance.MousePainter.enabled = true;

        UIInfo.m_n25.RemoveChildrenToPool();
        // The blank entry always sits at index 0, which is why selectedIndex is set to 0 below.
        var null_def = UIInfo.m_n25.AddItemFromPool().asButton;
        null_def.title = "空白";
        null_def.data = null;
        null_def.tooltips = "似乎随便画画就可以得到神奇的结果。";
        MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp", null);

        foreach (var kv in PracticeMgr.Instance.m_mapSpellDefs)
		{
			var def = PracticeMgr.Instance.GetSpellDef(kv.Key);
			// With no npc, every spell is listed. With an npc, a spell whose UnLock is 0 or less
			// is listed only if the npc already has it.
			if (def.UnLock <= 0 && npc != null && !npc.PropertyMgr.Practice.Spells.Contains(def.Name))
			{
				continue;
			}

			var button = UIInfo.m_n25.AddItemFromPool().asButton;
			button.title = def.DisplayName;
			button.data = kv.Key;
			button.tooltips = def.Desc;
		}

        SelectName = null;
		UIInfo.m_n25.selectedIndex = 0;
        UILogicMgr.Instance.ShowMiniHelp(12, true);
    }

    protected override void OnHide()
	{
		if (MapRender.Instance.PaintPanel != null)
		{
			MapRender.Instance.PaintPanel.gameObject.SetActive(false);
		}

		if (MapRender.Instance.MousePainter != null)
		{
			MapRender.Instance.MousePainter.enabled = false;
		}

		if (pause)
		{
			MainManager.Instance.Play(0, true);
			pause = false;
		}
    }
}
