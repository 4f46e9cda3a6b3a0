/*
 * Runs the game's main menu window: the static Show replaces any existing instance, and OnInit
 * wires every button to handlers that write start settings into GameWatch.Instance and then load
 * the GameWorld scene. The controller kept in m_Mode switches menu pages: the classic-mode button
 * moves to index 1, the load button to index 2, and the cancel buttons return to 0. On the first
 * open in a process, an activation-key check runs as a coroutine on GameWatch, and a
 * remote-settings refresh starts a version check that fills the update panel. UpdateSaveFile
 * stores save details on each list item, and the load button reads them back, while OnUpdate
 * enables the load and start buttons each frame from the current selections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Wnd_MainMenu : Window
{
    /// <summary>
    /// The live menu window; Show disposes the previous one before assigning a new one, so this
    /// path keeps at most one.
    /// </summary>
    public static Wnd_MainMenu Instance;
    private UI_GameMenu UIInfo;
    private Controller m_Mode;
    private string GameKey;
    /// <summary>
    /// Counts clicks on m_n45 made while Left Ctrl is held; at 10 or more, m_n35 becomes enabled.
    /// </summary>
    private int build;
    /// <summary>
    /// Static, so it survives across instances: it is true only until the first OnInit finishes,
    /// which limits the description panel and the key check to that first menu.
    /// </summary>
    private static bool FristOpen = true;

    public Wnd_MainMenu()
    {
    }

    /// <summary>
    /// The old window is hidden at once and disposed before a fresh instance is created and shown.
    /// </summary>
    public static void Show()
    {
        if (Instance != null)
        {
            Instance.HideImmediately();
            Instance.Dispose();
        }

        Instance = new Wnd_MainMenu();
        Instance.ShowOrUpdate();
    }

    /// <summary>
    /// Indexed by m_n16.selectedIndex in DriverChanged, so the difficulty list must have exactly
    /// these three entries in this order; index 0 is the difficulty that refuses m_n35.
    /// </summary>
    private static string[] DriverDesc = new string[]{
        "波澜不惊\n事件发生的概率正常\n修炼难度大幅降低\n生存难度大幅降低\n心境调节更容易\n天劫威力较低\n快速模式仅推荐新手游玩",
        "芸芸众生\n事件发生的概率正常\n更快的修炼速度\n更少的参悟消耗\n偶尔会发生危险\n天劫威力正常\n适合大部分玩家",
        "大起大落\n事件发生的概率很频繁\n正常的修炼速度\n正常的参悟消耗\n经常发生激烈的战斗或事件\n天劫威力很强\n适合渴望挑战的玩家",
    };

    protected override void OnInit()
    {
        // The handler is subscribed before the forced refresh so that the refreshed settings start
        // the version check.
        RemoteSettings.Updated += CheckGameVaild;
        RemoteSettings.ForceUpdate(); // 强制更新
        GameWatch.Instance.InitUISystem();
        UIInfo = UI_GameMenu.CreateInstance();
        this.contentPane = this.UIInfo;
        this.UIInfo.opaque = false;
        this.modal = true;

        // Starts disabled; it is enabled by the classic-mode button or by the ten Ctrl-clicks.
        UIInfo.m_n35.enabled = false;

        GameWatch.Instance.NormalBegin = true;
        UIInfo.m_Desc.visible = FristOpen;

        UIInfo.m_n45.onClick.Add(delegate
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                build += 1; // 按住左Ctrl连续点击10次即可启用真仙模式选项
                if (build >= 10) UIInfo.m_n35.enabled = true;
            }
        });
        // Because FristOpen is cleared right after this, the key check runs once per process.
        if (FristOpen)
        {
            CheckGameKey();
        }

        FristOpen = false;
        m_Mode = UIInfo.GetControllerAt(0);
        // "Teach" becomes 1 when the tutorial button is used; until then both mode buttons only
        // show a locked message.
        if (GlobleDataMgr.Instance.GetInt("Teach") > 0)
        {
            //经典模式
            UIInfo.m_n6.grayed = false;
            UIInfo.m_n6.onClick.Add(delegate
            {
                // With NewCount at 0 the player must confirm through a dialog; the result "1"
                // means confirm, and any other result leaves the page and seed unchanged.
                if (GlobleDataMgr.Instance.NewCount == 0)
                {
                    Wnd_Message.Show("我们强烈建议您先进行一次[color=#D06508]新人模式[/color]。\n新人模式下会使用我们预制好的地图和角色开局，这会让您更加容易上手并熟悉游戏。\n当然这并不是必须的,确定要使用经典模式吗？", MessageShowType.TwoBtn, delegate (string rs)
                    {
                        if (rs == "1")
                        {
                            // The seed is the absolute value of the current time's hash code,
                            // passed through Nums2BigString, so each confirmed start gets a
                            // time-based map seed.
                            GameWatch.Instance.Seed = GameUlt.Nums2BigString(Mathf.Abs(DateTime.Now.GetHashCode()));
                            m_Mode.selectedIndex = 1;
                        }
                    }, true);
                }
                else
                {
                    GameWatch.Instance.Seed = GameUlt.Nums2BigString(Mathf.Abs(DateTime.Now.GetHashCode()));
                    m_Mode.selectedIndex = 1;
                }
                

                // This runs as soon as the dialog is shown and does not wait for its answer, so
                // m_n35 becomes enabled even if the player declines.
                UIInfo.m_n35.enabled = true;
            });

            //创建简单模式开始游戏
            UIInfo.m_n64.grayed = false;
            // The newbie preset fixes every setting: size level 0, driver "EasyFate", Normal mode
            // and a constant seed, so every newbie game starts on the same map.
            UIInfo.m_n64.onClick.Add(delegate
            {
                GameWatch.Instance.NewbeeMode = true;
                GameWatch.Instance.RealMode = false;
                this.m_Mode.selectedIndex = 0;
                GameWatch.Instance.SizeLevel = 0;
                GameWatch.Instance.DriverName = "EasyFate";
                GameWatch.Instance.LoadFile = string.Empty;
                GameWatch.Instance.LoadVersion = 0;
                GameWatch.Instance.ReplayFile = string.Empty;
                GameWatch.Instance.Mode = g_emGameMode.Normal;
                GameWatch.Instance.Seed = "49589";
                SceneManager.LoadScene("GameWorld");
            });
        }
        else
        {
            //经典模式
            UIInfo.m_n6.onClick.Add(delegate
            {
                Wnd_Message.Show("经典模式需要先完成基础教学才能解锁", MessageShowType.OnlyOkBtn);
            });

            //创建简单模式开始游戏
            UIInfo.m_n64.onClick.Add(delegate
            {
                Wnd_Message.Show("新人模式需要先完成基础教学才能解锁", MessageShowType.OnlyOkBtn);
            });
        }

        // "Teach" is set and saved before the scene loads, so the two modes are unlocked the next
        // time the menu initializes; ".Teach." is passed as LoadFile for the tutorial start.
        UIInfo.m_n32.onClick.Add(delegate
        {
            GameWatch.Instance.RealMode = false;
            GameWatch.Instance.NewbeeMode = false;
            GlobleDataMgr.Instance.SetInt("Teach", 1);
            GlobleDataMgr.SaveData();
            GameWatch.Instance.LoadFile = ".Teach.";
            SceneManager.LoadScene("GameWorld");
        });

        //读取游戏的UI初始化
        UIInfo.m_n8.onClick.Add(delegate
        {
            // The save list is rebuilt on every visit to page 2, so files added or deleted since
            // the last visit show up.
            m_Mode.selectedIndex = 2;
            UpdateSaveFile();
        });

        //退出游戏按钮
        UIInfo.m_n10.onClick.Add(delegate
        {
            // Global data is saved first, because Application.Quit ends the process.
            GlobleDataMgr.SaveData();
            Application.Quit();
        });

        UIInfo.m_n35.onClick.Add(delegate
        {
            // Difficulty index 0 refuses the hardcore checkbox and unchecks it again.
            if (UIInfo.m_n16.selectedIndex == 0)
            {
                Wnd_Message.Show("波澜不惊不能开启真仙模式", MessageShowType.OnlyOkBtn);
                UIInfo.m_n35.selected = false;
                return;
            }
            else
            {
                if (UIInfo.m_n35.selected)
                {
                    // Players with a NewCount below 5 must confirm; any dialog result other than
                    // "1" unchecks the box.
                    if (GlobleDataMgr.Instance.NewCount < 5)
                    {
                        Wnd_Message.Show("我们强烈建议您在进行真仙模式前尽可能的熟悉游戏，真仙模式下您将会面临极大的挑战。\n确定要打开真仙模式吗？", MessageShowType.TwoBtn, delegate (string rs)
                        {
                            if (rs != "1") UIInfo.m_n35.selected = false;
                        });
                    }
                }
            }
        });

        //自定义难度
        UIInfo.m_n16.onChanged.Add(DriverChanged);

        //开始真实模拟
        UIInfo.m_n17.onClick.Add(delegate
        {
            GameWatch.Instance.RealMode = false;
            GameWatch.Instance.NewbeeMode = false;
            GameWatch.Instance.SizeLevel = UIInfo.m_n15.selectedIndex;
            GameWatch.Instance.DriverName = UIInfo.m_n16.value;
            GameWatch.Instance.LoadFile = string.Empty;
            GameWatch.Instance.LoadVersion = 0;
            GameWatch.Instance.ReplayFile = string.Empty;

            // Mode priority: HardCore if m_n35 is checked; otherwise Build if m_n44 is visible and
            // checked; otherwise Normal. For example, m_n35 unchecked with m_n44 visible and
            // checked gives Build, and RealMode stays false.
            GameWatch.Instance.Mode = UIInfo.m_n35.selected == true ? g_emGameMode.HardCore : g_emGameMode.Normal;
            if (UIInfo.m_n44.visible && GameWatch.Instance.Mode == g_emGameMode.Normal)
            {
                GameWatch.Instance.Mode = UIInfo.m_n44.selected == true ? g_emGameMode.Build : g_emGameMode.Normal;
            }

            if (GameWatch.Instance.Mode == g_emGameMode.HardCore) GameWatch.Instance.RealMode = true;

            // Logs an analytics event with the chosen settings before the scene change.
            GameWatch.Instance.BuryingPoint(BuryingPointType.CkickNewGame, new Dictionary<string, object>()
            {
                {"RealMode",GameWatch.Instance.RealMode},
                {"SizeLevel",GameWatch.Instance.SizeLevel},
                {"DriverName",GameWatch.Instance.DriverName},
                {"Mode",GameWatch.Instance.Mode}
            });
            SceneManager.LoadScene("GameWorld");
        });

        //读取选择取消
        UIInfo.m_loadbg.m_n5.onClick.Add(delegate
        {
            m_Mode.selectedIndex = 0;
        });
        UIInfo.m_bbg.m_n5.onClick.Add(delegate
        {
            m_Mode.selectedIndex = 0;
        });

        //打开成就系统
        UIInfo.m_n36.onClick.Add(delegate
        {
            Wnd_Achievement.ShowWnd();
        });

        //读取选中的存档
        UIInfo.m_n24.onClick.Add(delegate
        {
            // An index of -1 means no save is selected, and the click does nothing.
            if (UIInfo.m_n22.selectedIndex >= 0)
            {
                var item = UIInfo.m_n22.GetChildAt(UIInfo.m_n22.selectedIndex).asButton;
                // data2 is the outdated flag set in UpdateSaveFile; data, data3 and data4 are cast
                // back to the string, float and g_emGameMode stored there.
                if ((bool)item.data2)
                {
                    Wnd_Message.Show("该存档的版本号过低，我们无法保证数据的正确性。\n继续尝试读取该存档么？", MessageShowType.TwoBtn, delegate (string rs)
                    {
                        if (rs == "1")
                        {
                            GameWatch.Instance.RealMode = false;
                            GameWatch.Instance.NewbeeMode = false;
                            GameWatch.Instance.LoadFile = string.Empty;
                            GameWatch.Instance.LoadFile = (string)item.data;
                            GameWatch.Instance.LoadVersion = (float)item.data3;
                            GameWatch.Instance.Mode = (g_emGameMode)item.data4;
                            SceneManager.LoadScene("GameWorld");
                        }
                    }, true, "读取存档");
                }
                else
                {
                    GameWatch.Instance.RealMode = false;
                    GameWatch.Instance.NewbeeMode = false;
                    GameWatch.Instance.LoadFile = string.Empty;
                    GameWatch.Instance.LoadFile = (string)item.data;
                    GameWatch.Instance.LoadVersion = (float)item.data3;
                    GameWatch.Instance.Mode = (g_emGameMode)item.data4;
                    SceneManager.LoadScene("GameWorld");
                }
            }
        });

        //绑定打开更新界面
        UIInfo.m_n26.onClick.Add(delegate
        {
            // Toggles the update panel between index 0 and index 1.
            UIInfo.m_Update.selectedIndex = UIInfo.m_Update.selectedIndex == 0 ? 1 : 0;
        });
        UIInfo.m_updatebg.m_n5.onClick.Add(delegate
        {
            UIInfo.m_Update.selectedIndex = 0;
        });

        UIInfo.m_banben.text = Application.version;

        // Stays disabled until GetUpdate has filled in the update text.
        UIInfo.m_n26.enabled = false;

        //打开设置
        UIInfo.m_n12.onClick.Add(delegate
        {
            Wnd_Setting.Instance.ShowOrUpdate();
        });

        //解锁模式
        UIInfo.m_n38.onClick.Add(delegate
        {
            // The description panel is hidden only when transition "t2" finishes.
            UIInfo.GetTransition("t2").Play(() => { UIInfo.m_Desc.visible = false; });
        });

        //地图种子
        UIInfo.m_n59.onClick.Add(delegate
        {
            // The dialog is pre-filled with the current seed; an empty or null answer keeps the
            // existing seed.
            Wnd_Message.Show(GameWatch.Instance.Seed, MessageShowType.TwoBtn, delegate (string rs)
            {
                if (string.IsNullOrEmpty(rs)) return;
                GameWatch.Instance.Seed = rs;
            }, true, "地图种子", 1);
        });

        MakeFullScreen();
    }

    /// <summary>
    /// Writes each manager singleton's Instance to the log, one line per manager.
    /// </summary>
    private void Check()
    {
        Debug.Log(EventMgr.Instance);
        Debug.Log(LuaMgr.Instance);
        Debug.Log(ReplayMgr.Instance);
        Debug.Log(MapStoryMgr.Instance);
        Debug.Log(SchoolGlobleMgr.Instance);
        Debug.Log(SchoolMgr.Instance);
        Debug.Log(PropertyMgr.Instance);
        Debug.Log(ModifierMgr.Instance);
        Debug.Log(BiomenMgr.Instance);
        Debug.Log(PlacesMgr.Instance);
        Debug.Log(PracticeMgr.Instance);
        Debug.Log(TerrainMgr.Instance);
        Debug.Log(ThingMgr.Instance);
        Debug.Log(AreaMgr.Instance);
        Debug.Log(CommandMgr.Instance);
        Debug.Log(NpcMgr.Instance);
        Debug.Log(EsotericaMgr.Instance);
        Debug.Log(WorldMgr.Instance);
        Debug.Log(JobMgr.Instance);
        Debug.Log(GameEventMgr.Instance);
        Debug.Log(UILogicMgr.Instance);
        Debug.Log(TeachExMgr.Instance);
        Debug.Log(SaveMgr.Instance);
        Debug.Log(MsgMgr.Instance);
    }

    /// <summary>
    /// Shows the description panel with the text for the chosen difficulty; choosing index 0 also
    /// unchecks m_n35, so hardcore cannot stay selected on that difficulty.
    /// </summary>
    private void DriverChanged()
    {
        KLog.Dbg(UIInfo.m_n16.selectedIndex.ToString());
        UIInfo.m_n54.visible = true;
        UIInfo.m_n53.text = DriverDesc[UIInfo.m_n16.selectedIndex];
        if (UIInfo.m_n16.selectedIndex == 0)
        {
            UIInfo.m_n35.selected = false;
        }
    }


    /// <summary>
    /// The check is skipped unless the mode is Normal. Without a stored key, an input dialog asks
    /// for one; the coroutine runs on GameWatch so it is not tied to this window.
    /// </summary>
    private void CheckGameKey()
    {
        if (GameWatch.Instance.Mode != g_emGameMode.Normal) return;
        GameKey = PlayerPrefs.GetString("GameKey");
        if (string.IsNullOrEmpty(GameKey))
        {
            Wnd_Message.Show(string.Empty, MessageShowType.OnlyOkBtn, delegate (string key)
            {
                GameKey = key;
                GameWatch.Instance.StartCoroutine(_CheckGameKey());
            }, true, "请输入激活码", 1);
        }
        else
        {
            GameWatch.Instance.StartCoroutine(_CheckGameKey());
        }
    }

    IEnumerator _CheckGameKey()
    {
        // The remote file name is the MD5 hash of the key, and the downloaded text must equal the
        // key exactly to pass.
        var hash = Assets.USecurity.Md5.ComputeHash(GameKey);

        var filename = $@"https://keys.example/gamekey/keys/{hash}.txt";

        var wnd = Wnd_Message.Show("验证激活码中……", MessageShowType.NoBtn);

        WWW w = new WWW(filename);

        yield return w;

        wnd.Close();

        // On failure the stored key is deleted and the game quits once OK is pressed; on success
        // the key is saved, so the next launch skips the prompt.
        if (w == null || !w.isDone || w.text != GameKey)
        {
            PlayerPrefs.DeleteKey("GameKey");
            PlayerPrefs.Save();
            Wnd_Message.Show("激活码错误或者网络异常", MessageShowType.OnlyOkBtn, (r) => { Application.Quit(); });
        }
        else
        {
            PlayerPrefs.SetString("GameKey", GameKey);
            PlayerPrefs.Save();
        }
    }

    private void CheckGameVaild()
    {
        GameWatch.Instance.StartCoroutine(GetUpdate());
    }

    /// <summary>
    /// Compares the remote version number with the stored "CurV". For example, with CurV 1.2 and
    /// remote 1.3 the update panel opens and 1.3 is stored, so the panel does not open by itself
    /// again until a higher number appears.
    /// </summary>
    IEnumerator GetUpdate()
    {
        var getV = new WWW("https://updates.example/web/v.txt");
        yield return getV;
        var s = float.Parse(getV.text);
        var Visvild = GlobleDataMgr.Instance.GetFloat("CurV") < s;//版本是不是较低

        var getuodate = new WWW("https://updates.example/web/update.txt");
        yield return getuodate;
        // Both downloads yield, so the window may be gone or the game scene already loaded by the
        // time they finish; either case stops here.
        if (UIInfo == null) yield break;
        if (SceneManager.GetActiveScene().name == "GameWorld") yield break;
        if (Visvild)
        {
            UIInfo.m_Update.selectedIndex = 1;
            GlobleDataMgr.Instance.SetFloat("CurV", s);
        }
        UIInfo.m_n28.text = getuodate.text;
        UIInfo.m_new.visible = Visvild;
        UIInfo.m_new.text = s.ToString();
        UIInfo.m_n26.enabled = true;
    }

    /// <summary>
    /// Collects every *.save file under the saves folder, including subfolders, and returns early
    /// if the folder does not exist.
    /// </summary>
    private void UpdateSaveFile()
    {
        string root = GFileUtil.LocateFile("saves");
        if (!Directory.Exists(root)) return;

        FileInfo[] files = new DirectoryInfo(GFileUtil.LocateFile("saves")).GetFiles("*.save", SearchOption.AllDirectories);
        List<FileInfo> list = new List<FileInfo>(files);
        // Sorts descending by last write time, so the newest save is listed first.
        list.Sort((FileInfo a, FileInfo b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
        UIInfo.m_n22.RemoveChildrenToPool();
        // A save whose header V is below this remote threshold is shown in red and flagged through
        // data2.
        var v = RemoteSettings.GetFloat("SaveV");
        foreach (var file in list)
        {
            var t = this.UIInfo.m_n22.AddItemFromPool() as UI_LoadLable;

            try
            {
                // Removes the five-character ".save" suffix, for example "slot1.save" becomes
                // "slot1"; the name is then used to rebuild the path for the header read and for
                // deletion.
                string name = file.Name.Remove(file.Name.Length - 5);
                SaveMgr.SaveHead saveHead = ObnoVo.GameUlt.GetFileHead(GFileUtil.LocateFile(string.Format("/saves/{0}.save", name)));
                var rname = name;
                // When WordCheck returns true only the displayed title is masked; data keeps the
                // real name used for loading.
                if (GameUlt.WordCheck(rname))
                {
                    rname = "*********";
                }

                // Hardcore and build saves get a coloured tag after the name.
                if (saveHead.M == g_emGameMode.HardCore) rname += "[color=#9e6404][真仙][/color]";
                if (saveHead.M == g_emGameMode.Build) rname += "[color=#9e6404][建造][/color]";
                if (saveHead.V < v)
                {
                    t.title = string.Format("{0}[color=#ff0000]({1})[/color]", rname, saveHead.V);
                    t.data = name;
                    t.data2 = true;
                    t.data3 = saveHead.V;
                    t.data4 = saveHead.M;
                    t.tooltips = string.Format("该存档版本号过低\n{0}", file.LastWriteTime);
                }
                else
                {
                    t.title = string.Format("{0}", rname);
                    t.data2 = false;
                    t.data3 = saveHead.V;
                    t.data4 = saveHead.M;
                    t.data = name;
                    t.tooltips = string.Format("{0}", file.LastWriteTime);
                }
                // Each list item gets its own delete handler.
                t.m_n113.onClick.Add(OnClickDel);
                t.enabled = true;
            }
            catch (Exception ex)
            {
                KLog.Err(ex.ToString());
                t.enabled = false;
            }
        }
    }

    /// <summary>
    /// The sender's parent is the list item, whose data holds the save name set in UpdateSaveFile;
    /// after the player confirms, the file is deleted and the item is removed from the list.
    /// </summary>
    private void OnClickDel(EventContext context)
    {
        var component = context.sender.parent;
        string name = (string)component.data;
        string fileName = GFileUtil.LocateFile(string.Format("/saves/{0}.save", name));
        Wnd_Message.Show(string.Format("确定要删除存档{0}吗？这将不可逆转。", name), MessageShowType.TwoBtn, delegate (string rs)
        {
            if (rs == "1")
            {
                File.Delete(fileName);
                this.UIInfo.m_n22.RemoveChild(component);
            }
        });
    }

    /// <summary>
    /// The load-failure message is shown once and the error is reset to None so it does not appear
    /// again; the scene object "BG" is then wrapped and shown inside m_BGHelper.
    /// </summary>
    protected override void OnShowUpdate(params object[] objs)
    {
        if (GameWatch.Instance.Error == g_emGameError.LoadFail)
        {
            Wnd_Message.Show("非常抱歉！存档读取失败。\n愤怒的您可能会责怪开发团队，您的确有理由这样做，这本不应该发生。\n我们非常抱歉！请尝试读取旧的存档。\n如果需要支持或者报告问题，请发送邮件至:support@studio.example。", MessageShowType.OnlyOkBtn, null, false);
            GameWatch.Instance.Error = g_emGameError.None;
        }

        GoWrapper wrapper = new GoWrapper(GameObject.Find("BG"));
        UIInfo.m_BGHelper.asGraph.SetNativeObject(wrapper);
    }

    /// <summary>
    /// Runs every frame: loading needs a selected save, and starting a game needs both a size and a
    /// difficulty selected.
    /// </summary>
    protected override void OnUpdate()
    {
        UIInfo.m_n24.enabled = UIInfo.m_n22.selectedIndex >= 0;
        UIInfo.m_n17.enabled = UIInfo.m_n15.selectedIndex >= 0 && UIInfo.m_n16.selectedIndex >= 0;
        base.OnUpdate();
    }



    protected override void OnHide()
    {

    }
}
