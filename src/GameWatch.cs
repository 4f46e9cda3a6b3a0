/*
 * Central persistent controller that survives scene loads and is created on demand through
 * Instance. Awake reads the launch platform from the first command-line argument and quits when
 * there is none. It then loads global settings, builds the audio sources on mixer groups, applies
 * the saved volume and UI scale, sets up shared JSON converters and subscribes to global and scene
 * events. Other code then calls it to play audio, show a progress dialog through CoroutineTip,
 * return to the menu, send bug reports and log analytics points. Windows opened during play are
 * recorded so that leaving a game can hide them or dispose of them.
 */
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using rail;
using SevenZip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Unity.Cloud.BugReporting;
using Unity.Cloud.BugReporting.Plugin;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using ObnoVo;

public class GameWatch : MonoBehaviour
{
    //singleton.mono system to ensure the code run.
    private static GameWatch _Instance;
    /// <summary>
    /// Creating the GameObject runs Awake during AddComponent, and Awake also assigns _Instance, so
    /// a component placed in a scene becomes the instance as soon as it wakes.
    /// </summary>
    public static GameWatch Instance
    {
        get
        {
            if (_Instance == null)
            {
                GameObject obj = new GameObject("_GameWatch");
                _Instance = obj.AddComponent<GameWatch>();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// 开始之前需不需要走正常流程（登录、创建角色）
    /// </summary>
    public bool NormalBegin = false;

    /// <summary>
    /// 地图大小等级
    /// </summary>
    public int SizeLevel = 0;

    /// <summary>
    /// 游戏模式
    /// </summary>
    public g_emGameMode Mode = g_emGameMode.Normal;

    /// <summary>
    /// 游戏内部入口
    /// </summary>
    public GameMain GameMain;

    /// <summary>
    /// 游戏内部错误信息
    /// </summary>
    public g_emGameError Error = g_emGameError.None;

    /// <summary>
    /// Launch platform chosen from the command line in Awake; None makes Awake call
    /// Application.Quit.
    /// </summary>
    public enum GMode
    {
        None,
        ST,
        WG,
    }

    private AudioSource BgmAudio;
    private AudioSource VoiceAudio;

    public AudioSource UnderAudio;
    public AudioSource UnderAudio2;
    public AudioSource UIAudio;
    public AudioMixer AudioMixer;

    public float LoadVersion;

    /// <summary>
    /// 随机种子，开始游戏的时候使用
    /// </summary>
    public string Seed;

    public bool NewbeeMode = false;

    public bool RealMode = false;

    public string LoadFile = string.Empty;

    public string ReplayFile = string.Empty;

    public string DriverName = "NormalFate";

    private string m_szCoroutineTip;
    public string TipTitle = "读取存档";
    /// <summary>
    /// Only a changed value does anything: null or empty closes the progress dialog and drops its
    /// tip, and any other text opens the dialog or updates it through ShowCoroutine under TipTitle.
    /// </summary>
    public string CoroutineTip
    {
        get { return m_szCoroutineTip; }
        set
        {
            if (value != m_szCoroutineTip)
            {
                m_szCoroutineTip = value;
                if (string.IsNullOrEmpty(m_szCoroutineTip))
                {
                    if (MessageWnd != null)
                    {
                        tip = null;
                        MessageWnd.Close();
                        MessageWnd = null;
                    }
                }
                else
                {
                    ShowCoroutine(m_szCoroutineTip, TipTitle);
                }
                
            }
        }
    }
    //WeGame DLC
    public bool WG_P = false;

    //平台模式
    public GMode gmod = GMode.None;

    public static JsonSerializerSettings JsonSetting;

    UnityBugReportingUpdater unityBugReportingUpdater;

    bool isCreatingBugReport = false;
    public bool isSubmitting = false;

    private void Awake()
    {
        _Instance = this;

        UpdateFont();

        //防止被KILL掉。
        DontDestroyOnLoad(gameObject);

        Application.runInBackground = true;
        Application.targetFrameRate = 60;

        //混层小分辨率
        Resolution res = Screen.currentResolution;
        if (res.height < 50 || res.width < 50)
        {
            Screen.SetResolution(800, 600, false);
        }

        //获取启动项
        string cl = Environment.CommandLine;
        string[] ss = Environment.GetCommandLineArgs();
        // Index 0 holds the executable path, so only the first real argument is checked, ignoring
        // case: "-ST" selects ST and "-wg" selects WG.
        if (ss != null && ss.Length > 1)
        {
            if (ss[1].ToLower() == "-st")
            {
                gmod = GMode.ST;
            }
            if (ss[1].ToLower() == "-wg")
            {
                gmod = GMode.WG;
            }
        }

        if (gmod == GMode.ST)
        {
            if (SteamManager.Initialized)
            {
            }
        }

        if (gmod == GMode.WG)
        {
            if (RailManager.Initialized)
            {
                // The callback is registered before the async check starts, so OnDlcReadlyEvent
                // can receive the result.
                RailManager.Instance.RegisterCallback(RAILEventID.kRailEventDlcCheckAllDlcsStateReadyResult, new RailEventCallBackHandler(OnDlcReadlyEvent));

                RailResult b = rail_api.RailFactory().RailDlcHelper().AsyncCheckAllDlcsStateReady(string.Empty);
                Debug.Log(b);
            }
        }

        if (gmod == GMode.None)
        {
            // Quit does not stop this method, and the rest of Awake still runs in this frame.
            Application.Quit();
        }

        //初始化GlobleData
        GlobleDataMgr.LoadData();
        // SceneManager_sceneLoaded runs after every scene load, and OnOpenWindow records windows
        // opened during play.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        GlobleEvent.Instance.RegisterEvent(g_emGlobleEventType.OpenWindow, OnOpenWindow);

        screensize = new Vector2(Screen.width, Screen.height);

        //获取声音播放器
        AudioMixer = Resources.Load("NormalMixer") as AudioMixer;
        UnderAudio = this.gameObject.AddComponent<AudioSource>();
        // Indexing with [0] throws if NormalMixer has no group at this path, so each group path
        // below must exist in the mixer asset.
        UnderAudio.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music/底噪/底噪")[0];
        UnderAudio2 = this.gameObject.AddComponent<AudioSource>();
        UnderAudio2.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music/底噪/底噪2")[0];
        UIAudio = this.gameObject.AddComponent<AudioSource>();
        UIAudio.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("UI")[0];
        UnderAudio.loop = true;
        UnderAudio2.loop = true;
        BgmAudio = gameObject.AddComponent<AudioSource>();
        BgmAudio.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Music/BGM")[0];
        VoiceAudio = gameObject.AddComponent<AudioSource>();
        VoiceAudio.outputAudioMixerGroup = AudioMixer.FindMatchingGroups("Voice/Talk")[0];
        float vol = GlobleDataMgr.Instance.GetFloat("Music",0.5f);
        // The mixer must already be loaded here, because both volume methods write its exposed
        // parameters.
        ChangeMusicVolume(vol,true);

        float voi = GlobleDataMgr.Instance.GetFloat("Voice", 0.5f);
        ChangeVoiceVolume(voi);

        float uiscale = PlayerPrefs.GetFloat("UIScale2", 0.5f);
        ChangeUIScale(uiscale, true);

        this.unityBugReportingUpdater = new UnityBugReportingUpdater();
        // Achievement is created and initialised here, so it is null for any code that reads it
        // before Awake has run.
        Achievement = new AchievementMgr();
        Achievement.Init();

        //强制保存一些东西
        SaveSamething();

        // Millisecond lies in 0–999, so the default seed is one of at most 1000 strings until
        // something assigns Seed.
        Seed = System.DateTime.Now.Millisecond.ToString();

        // JsonSetting is static and is built only once per process. Each type in the
        // ObnoVo.JsonConver namespace is created through its parameterless constructor and added
        // as a converter, so any type placed there needs such a constructor.
        if (JsonSetting == null)
        {
            JsonSetting = new JsonSerializerSettings();
            JsonSetting.NullValueHandling = NullValueHandling.Ignore;
            JsonSetting.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            JsonSetting.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
            List<Type> half = new List<Type>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (var item in assembly.GetTypes())
            {
                if (item.Namespace == "ObnoVo.JsonConver")
                {
                    JsonSetting.Converters.Add(Activator.CreateInstance(item) as JsonConverter);
                }
            }
        }

        LoadMiniTip();

        GlobleEvent.Instance.RegisterEvent(g_emGlobleEventType.ModeQuit, OnModeQuit);
    }

    void UpdateFont()
    {
        // A font set before this call takes priority. If the settings file exists but is empty,
        // the font is left unset; the fallback font applies only when the file is missing.
        if (!string.IsNullOrEmpty(UIConfig.defaultFont))
            return;

        string fontfile = GFileUtil.LocateFile("Settings/font.txt");
        if (System.IO.File.Exists(fontfile))
        {
            string v = GFileUtil.ReadTXT(fontfile);
            if (!string.IsNullOrEmpty(v))
            {
                UIConfig.defaultFont = v;
            }
        }
        else
        {
            UIConfig.defaultFont = "Microsoft YaHei";
        }
    }

    /// <summary>
    /// 读取小贴士
    /// </summary>
    void LoadMiniTip()
    {
        // Tips load once, one per line of the text file, and ShowCoroutine picks one of them at
        // random.
        if (MiniTips == null)
        {
            string v = GFileUtil.ReadTXT("Settings/Ui/MiniTip.txt",false);
            MiniTips = v.Split('\n');
        }
    }

    private void OnModeQuit(object[] objs)
    {
        // The quit flag makes repeated ModeQuit events show the dialog only once. Inside the
        // GameWorld scene the work goes to an auto-save call instead of quitting at once.
        if (quit)
            return;
        Wnd_Message.Show("抱歉，WeGame异常导致游戏即将退出。", 1, (r) =>
        {
            KLog.Err("MQuit!");
            quit = true;
            if (SceneManager.GetActiveScene().name == "GameWorld")
            {
                MainManager.Instance.DoAutoSave(2);
            }
            else
            {
                Application.Quit();
            }
        });
    }

    public void OnDlcReadlyEvent(RAILEventID id, EventBase data)
    {
        // WG_P is true only when the DLC with this id is reported as installed.
        WG_P = rail_api.RailFactory().RailDlcHelper().IsDlcInstalled(new RailDlcID(2000812));
    }


    //校验一些东西
    void SaveSamething()
    {
        string file = GFileUtil.LocateFile("Amazing Cultivation Simulator_Data/sharedassets.asset");
        // The file is written only when it does not exist. It holds the encrypted text "<mode>
        // <user key>", and any I/O or encryption exception is silently ignored.
        if (!System.IO.File.Exists(file))
        {
            try
            {
                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(file);

                string val = Assets.USecurity.AES.Encrypt(string.Format("{0} {1}", gmod.ToString(), GlobleDataMgr.Instance.GetUserKey()), "AES_KEY_PLACEHOLDER");
                streamWriter.Write(val);
                streamWriter.Close();
            }
            catch (Exception)
            {

            }
        }
    }

    #region Music

    public void ChangeMusicVolume(float f, bool save = true)
    {
        // Zero maps to -80, which mutes the group. Other values are interpolated between -20 and
        // 10: f = 0.5 gives -5, and f = 1 gives 10. Mathf.Lerp clamps f to 0–1.
        if (f == 0)
        {
            AudioMixer.SetFloat("MainMusic", -80);
        }
        else
        {
            AudioMixer.SetFloat("MainMusic", Mathf.Lerp(-20, 10, f));
        }
        if (save)
        {
            GlobleDataMgr.Instance.SetFloat("Music", f);
        }
    }

    /// <summary>
    /// Uses the same mapping as music but always saves the value under "Voice".
    /// </summary>
    public void ChangeVoiceVolume(float f)
    {
        if (f == 0)
        {
            AudioMixer.SetFloat("MainVoice", -80);
        }
        else
        {
            AudioMixer.SetFloat("MainVoice", Mathf.Lerp(-20, 10, f));
        }
        GlobleDataMgr.Instance.SetFloat("Voice", f);
    }


    public float GetAutoSaveTime()
    {
        // HardCore always uses 15 whatever the player set; other modes read the saved "AutoSave"
        // value, which defaults to 15.
        if (World.Instance != null && World.Instance.GameMode == g_emGameMode.HardCore)
            return 15;

        float val = GlobleDataMgr.Instance.GetFloat("AutoSave",15);
        return val;
    }


    public void ChangeUIScale(float f, bool apply = true)
    {
        if (apply)
        {
            // A larger f lowers the design resolution, so content scales up more. f = 0 gives
            // 1728×1260, f = 0.5 gives 1440×900 and f = 1 gives 1152×540. The value is saved even
            // when apply is false.
            GRoot.inst.SetContentScaleFactor(
                Mathf.CeilToInt(1440 * Mathf.Lerp(1.2f, 0.8f, f)),
                Mathf.CeilToInt(900 * Mathf.Lerp(1.4f, 0.6f, f)),
                UIContentScaler.ScreenMatchMode.MatchWidth
                );
        }
            
        PlayerPrefs.SetFloat("UIScale2",f);
    }

    public void ChangeSaveTime(int v)
    {
        GlobleDataMgr.Instance.SetFloat("AutoSave", v);
    }
    #endregion

    bool initui = false;
    public void InitUISystem()
    {
        // Guarded so the loader extension and UI binding are registered only once, however often
        // this is called.
        if (initui)
            return;
        UIObjectFactory.SetLoaderExtension(typeof(GMyLoader));
        //绑定UI
        ObnoVo.UI.InGame.InGameBinder.BindAll();
        initui = true;
    }

    List<Window> lisGamingWindow = new List<Window>();

    /// <summary>
    /// 全局的打开界面监控
    /// 游戏运行中打开的窗口会被记录下来
    /// </summary>
    /// <param name="objs"></param>
    private void OnOpenWindow(object[] objs)
    {
        Window w = objs[0] as Window;
        // Only windows opened while MainManager is running are recorded. Back2Menu and the
        // MainMenu scene load later hide them and clear the list.
        if (MainManager.Instance != null && MainManager.Instance.Runing)
        {
            lisGamingWindow.Add(w);
        }
    }


    #region MonoCoroutine
    public void StartMonoCoroutine(IEnumerator m)
    {
        StartCoroutine(m);
    }

    private string tip = string.Empty;
    public void ShowCoroutine(string txt, string title = "")
    {
        if (MessageWnd == null)
        {
            if (MiniTips != null && MiniTips.Length > 0)
            {
                // The tip is picked only when the dialog is first created. Later updates reuse the
                // same tip until CoroutineTip clears it.
                tip = MiniTips[UnityEngine.Random.Range(0, MiniTips.Length)];
            }
            MessageWnd = Wnd_Message.Show(txt, 0, null, true, title);
            MessageWnd.UpdateShow(txt, 0, null, title, 0, 0, string.Empty, tip);
        }
        else
        {
            MessageWnd.UpdateShow(txt, 0, null, title, 0, 0, string.Empty, tip);
        }
    }
    #endregion

    private string[] MiniTips;

    #region Audio
    private Wnd_Message MessageWnd;

    public void PlayUIAudio(string name)
    {
        StartCoroutine(_PlayResourceSound(UIAudio, name));
    }

    public void PlayBGM(string name, bool loop = false)
    {
        // BGM and the two under tracks take a bare name under Sound/BGM/. PlayVoice passes its
        // name as the full resource path.
        StartCoroutine(_PlaySound(BgmAudio, "Sound/BGM/" + name, loop, true));
    }

    public void PlayVoice(string name)
    {
        //未关闭对话提示音
        if (PlayerPrefs.GetInt("CloseTeachVoice") <= 0)
            StartCoroutine(_PlaySound(VoiceAudio, name, false, false));
    }

    public void PlayUnder(string name)
    {
        StartCoroutine(_PlaySound(UnderAudio, "Sound/BGM/" + name, true, true));
    }

    public void PlayUnder2(string name)
    {
        StartCoroutine(_PlaySound(UnderAudio2, "Sound/BGM/" + name, true, true));
    }

    public void PlaySound(Vector3 pos, string path)
    {
        // A pooled empty sound object plays the clip and is handed back to ResourceLoader after
        // the clip's length in seconds.
        GameObject soundObj = ResourceLoader.Inst.NewGameObject("Sound/EmptySound");
        AudioSource sound = soundObj.GetComponent<AudioSource>();
        UnityEngine.Object res = Resources.Load(path);
        sound.clip = res as AudioClip;
        sound.Play();
        ResourceLoader.Inst.Recycle(soundObj, sound.clip.length);
    }

    IEnumerator _PlayResourceSound(AudioSource source, string path)
    {
        ResourceRequest res = Resources.LoadAsync(path);
        yield return res;

        source.clip = res.asset as AudioClip;
        source.Play();
    }

    /// <summary>
    /// An empty name stops the source and clears its clip. Each call runs its own coroutine and
    /// none cancels another, so calls made close together can overlap on the same source.
    /// </summary>
    IEnumerator _PlaySound(AudioSource source, string name ,bool loop = false, bool fade = true)
    {
        if (string.IsNullOrEmpty(name))
        {
            source.Stop();
            source.clip = null;
            yield break;
        }
        if (source == null)
        {
            yield break;
        }

        if (source.isPlaying)
        {
            if (fade)
            {
                // A playing source fades to silence over 10 seconds before the new clip replaces
                // it; without fade it only pauses.
                Tweener t = source.DOFade(0, 10);
                yield return t.WaitForCompletion();
            }
            else
            {
                source.Pause();
            }
        }

        string path = name;
        ResourceRequest req = Resources.LoadAsync<AudioClip>(path);
        yield return req;
        source.clip = req.asset as AudioClip;
        source.loop = loop;
        source.Play();
        if (fade)
        {
            // The fade-in starts at 0.2 volume and reaches 1 over 5 seconds; without fade the
            // volume jumps to 1.
            source.volume = 0.2f;
            source.DOFade(1, 5);
        }
        else
        {
            source.volume = 1;
        }
    }
    #endregion

    public bool IsPlayingBGM()
    {
        return BgmAudio.isPlaying;
    }


    //回菜单
    public void Back2Menu()
    {
        // The game is paused first. Failures while disposing of recorded windows or destroying
        // MainManager are logged, so audio is still paused and the menu scene still loads.
        MainManager.Instance.Pause(true);

        Wnd_GameMain.Instance.Hide();
        Wnd_Setting.Instance = null;

        try
        {
            foreach (var item in lisGamingWindow)
            {
                item.Hide();
                item.Dispose();
            }
            lisGamingWindow.Clear();
            MainManager.Instance.Destroy();
        }
        catch (Exception e)
        {
            KLog.Err(e.ToString());
        }
        

        UnderAudio.Pause();
        UnderAudio2.Pause();
        VoiceAudio.Pause();
        BgmAudio.Pause();

        SceneManager.LoadScene("MainMenu");
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        // Returning to MainMenu closes any progress dialog, hides leftover windows, destroys the
        // GameMain component and unlocks the cursor.
        if (arg0.name == "MainMenu")
        {
            CoroutineTip = null;
            foreach(var item in lisGamingWindow)
            {
                item.Hide();
            }
            lisGamingWindow.Clear();
            if (this.GameMain != null)
            {
                GameObject.Destroy(this.GameMain);
                this.GameMain = null;
            }
            if (EffectPool.Instance != null)
            {
                EffectPool.Instance.Clear();
            }
            Cursor.lockState = CursorLockMode.None;
        }

        // On every scene load, global data and preferences are saved, then unused assets are
        // unloaded and a garbage collection is forced.
        GlobleDataMgr.SaveData();
        PlayerPrefs.Save();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public bool TrueQuit = false;

    AssetBundleCreateRequest asset;

    #region Bug
    /// <summary>
    /// 创建一个Bug
    /// </summary>
    public void CreateBugReport(string t, string desc, bool pic = false, string lx = null)
    {
        // The flag blocks overlapping requests. It is cleared inside the report callback, just
        // before submission starts.
        if (this.isCreatingBugReport)
            return;
        this.isCreatingBugReport = true;
        
        // With pic the screenshot covers the full screen; without it only a 100×100 capture is
        // taken.
        UnityBugReporting.CurrentClient.TakeScreenshot(pic?Screen.width:100, pic ? Screen.height : 100, delegate (BugReportScreenshot s)
        {
            UnityBugReporting.CurrentClient.CreateBugReport(delegate (BugReport br)
            {
                if (string.IsNullOrEmpty(br.ProjectIdentifier))
                {
                    Debug.LogWarning("The bug report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityBugReporting.Configure().");
                }
                string pn = "Unknown";
                string plv = "0.0";
                foreach(var item in br.DeviceMetadata)
                {
                    if (item.Name == "Platform")
                    {
                        pn = item.Value;
                    }
                    if (item.Name == "Version")
                    {
                        plv = item.Value;
                    }
                }
                // Joins the device's Platform and Version metadata, for example "X" and "1.2" give
                // "X.1.2". The defaults give "Unknown.0.0".
                br.Dimensions.Add(new BugReportNamedValue("Platform.Version", string.Format("{0}.{1}", pn, plv)));
                br.Dimensions.Add(new BugReportNamedValue("Platform.GameKey", PlayerPrefs.GetString("GameKey")));
                br.Dimensions.Add(new BugReportNamedValue("Contacts", lx));
                this.CurrentBugReport = br;
                this.isCreatingBugReport = false;
                StartCoroutine(this.SubmitBugReport(t ,desc));
            });
        });
    }

    public BugReport CurrentBugReport
    {
        get;
        private set;
    }

    public IEnumerator SubmitBugReport(string t,string desc)
    {
        // Nothing happens while a send is in progress or when no report has been created.
        if (this.isSubmitting || this.CurrentBugReport == null)
        {
            yield break;
        }
        MainManager.Instance.Pause(true);
        this.isSubmitting = true;
        this.CurrentBugReport.Summary = t;
        // Saves the running game as "_Bug", then compresses it to a .7z beside it and attaches the
        // bytes. Both files are deleted afterwards. Any failure in this step is ignored, and the
        // report is sent without the attachment.
        yield return MainManager.Instance.Save(false, "_Bug");
        try
        {
            string saveFile = GFileUtil.LocateFile(string.Format("/saves/_Bug.save"));
            SevenZipHelper.Zip(saveFile, saveFile.Replace(".save",".7z"),null);
            System.IO.FileStream fileStream = new System.IO.FileStream(saveFile.Replace(".save", ".7z"), System.IO.FileMode.Open);
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            this.CurrentBugReport.Attachments.Add(new BugReportAttachment("SaveFile.7z", "SaveFile.7z", "text/plain", bytes));
            fileStream.Close();
            fileStream.Dispose();
            System.IO.File.Delete(saveFile.Replace(".save", ".7z"));
            System.IO.File.Delete(saveFile); 
        }
        catch (Exception)
        {
        }

        if (!string.IsNullOrEmpty(desc))
        {
            this.CurrentBugReport.Fields.Add(new BugReportNamedValue
            {
                Name = "Description",
                Value = desc
            });
        }
        // The game resumes before sending. The send callback clears the report and the submitting
        // flag whether or not it succeeded, then tells an open Wnd_Bug that submission has
        // finished.
        MainManager.Instance.Play(0, true);
        UnityBugReporting.CurrentClient.SendBugReport(this.CurrentBugReport, delegate (bool success, BugReport br2)
        {
            this.CurrentBugReport = null;
            this.isSubmitting = false;
            if (Wnd_Bug.Instance != null && Wnd_Bug.Instance.isShowing)
            {
                Wnd_Bug.Instance.FinishSubmitting();
            }
        });
        yield break;
    }
    #endregion

    void Update()
    {
        if (this.unityBugReportingUpdater != null)
        {
            // The plugin's updater is reset and restarted as a coroutine every frame.
            this.unityBugReportingUpdater.Reset();
            StartCoroutine(this.unityBugReportingUpdater);
        }
    }

    private void Start()
    {
        if (UnityBugReporting.CurrentClient == null)
        {
            // Configures the bug-reporting client once, if none exists; CreateBugReport depends on
            // CurrentClient being set.
            UnityBugReporting.Configure();
        }
    }

    Vector2 screensize;

    bool quit = false;

    private void OnApplicationFocus(bool hasFocus)
    {
        //游戏中丢失焦点的处理
        if(SceneManager.GetActiveScene().name == "GameWorld" && hasFocus && !GameMain.Paint)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    private void GC()
    {
        System.GC.Collect();
    }

    void OnApplicationQuit()
    {
        // The first quit in HardCore is cancelled and an auto-save runs; TrueQuit lets the next
        // quit request through. Other quits only save global data.
        if (World.Instance != null && World.Instance.GameMode == g_emGameMode.HardCore && !TrueQuit)
        {
            Application.CancelQuit();
            MainManager.Instance.DoAutoSave(2);
            TrueQuit = true;
        }
        else
        {
            GlobleDataMgr.SaveData();
        }
    }

    private void OnDestroy()
    {
        PlayerPrefs.Save();
    }

    public ObnoVo.AchievementMgr Achievement
    {
        get;
        private set;
    }

    //埋点系统
    public void BuryingPoint(BuryingPointType type, Dictionary<string, object> objs = null)
    {
        if(objs == null)
        {
            objs = new Dictionary<string, object>();
        }
        // The caller's dictionary is changed in place. If it already holds "Type", Add throws
        // outside the try block, so callers must not use that key.
        objs.Add("Type",type.ToString());
        try
        {
            AnalyticsEvent.Custom("Points", objs);
        }
        catch(Exception e)
        {
            KLog.Err(e.ToString());
        }
    }

    /// <summary>
    /// Wraps a single value under the "Value" key and sends it as a new point.
    /// </summary>
    public void BuryingPoint(BuryingPointType type, object v)
    {
        Dictionary<string, object> objs = new Dictionary<string, object>();
        objs.Add("Value", v);
        BuryingPoint(type, objs);
    }
}
