/*
 * Boots a game scene and drives it every frame. Start sets up logging, the UI system and the
 * random seed, then runs the Begin coroutine. Begin initialises MainManager, chooses between
 * replay playback and recording, and waits on GameStart, which either loads a save or creates a
 * new world. GameStart overwrites the inspector debug flags from GameWatch's mode, so those flags
 * keep their inspector values only in a test start. Once setup is done, FixedUpdate steps
 * MainManager and the global events on the fixed clock, Update renders and flushes logs, and
 * OnDestroy tears down the managers and render singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class GameMain : MonoBehaviour
{
	[Header("LOG")]
	public bool LogEnable = true;
	public KLogLevel ConsoleLevel;
	public KLogLevel FileLevel = KLogLevel.Info;

	[Header("调试")]
	public string ReplayFile;
	public bool TestMap;
	/// <summary>
	/// -1 means Start derives the seed from GameWatch.Instance.Seed; any other value is used as it
	/// is.
	/// </summary>
	public int Seed = -1;
	/// <summary>
	/// Map edge passed to GridMgr in a test start; a normal start replaces it from Sizes.
	/// </summary>
	public int MapSize = 256;
	public bool NoEvent;
	public bool AllGod;
	public bool QuickBuild;
	public bool QuickWork;
	public bool NoDayNight;
	public bool ShowDebug;
	public bool NoFog;
	public bool NoNeed;
	public bool ShowAllBuff;
	public bool NoMonster;
	public bool NoCreateNpc;
	public int BeginNpcCount = 3;
	public bool TestItem;
	public float T;
	public bool BeginItem;
	public bool LoadGame;
	public bool CloseAutoSave;
	public bool TeachMode;
	public bool GodFabao;
	public bool NoTilemap;
	public bool NoBurning;
	public bool Paint;

	public bool DebugMode;
	public GameWatch.GMode TestGmod;
	public string EventDriver = "NormalFate";

	/// <summary>
	/// Created in Start and set to null in OnDestroy, which is why FixedUpdate and Update check it
	/// for null.
	/// </summary>
	private ObnoVo.MainManager MainManager = null;
	private KPerformanceMessage PM = new KPerformanceMessage();

	public static GameMain Instance
	{
		get;
		private set;
	}

	//----------------
	private int[] Sizes = new int[] { 96, 128, 192 };
	void Start()
	{
		Destorying = false;
		// 0.033333335 is 1/30 s, so FixedUpdate, and with it KCoroutine.Tick and MainManager.Step,
		// runs about 30 times per second of game time.
		Time.fixedDeltaTime = 0.033333335f;


		if (LogEnable)
		{
			KLog.SimpleInit("ObnoVo", "logs", true, ConsoleLevel, true, FileLevel, true);
		}

		// Instance must be set before Begin runs, because ReplayMgr.StartRecord reads
		// GameMain.Instance.Seed into the replay head.
		Instance = this;

		GameWatch.Instance.GameMain = this;
		GameWatch.Instance.InitUISystem();

		if (Seed == -1)
		{
			// In newbie mode the seed text must be a decimal integer, or int.Parse throws.
			// Otherwise any text is hashed with MD5 and the first four bytes of the digest become
			// the seed, so the same text always gives the same seed.
			if (GameWatch.Instance.NewbeeMode)
			{
				Seed = int.Parse(GameWatch.Instance.Seed);
			}
			else
			{
				Seed = System.BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(GameWatch.Instance.Seed)), 0);
			}
		}
		MainManager = new ObnoVo.MainManager();
		StartCoroutine(Begin());
	}

	/// <summary>
	/// Returns the frame rate measured by PM, whose samples are updated once per Update.
	/// </summary>
	public float GetFPS()
	{
		return PM.GetFPS();
	}

	IEnumerator Begin()
	{
		GameWatch.Instance.CoroutineTip = "读取配置";
		// ReplayMgr.Instance is assigned only in ReplayMgr.Init, and it is used below only after
		// MainManager.Init has finished.
		yield return MainManager.Init();
		// A ReplayFile set in the inspector takes priority over the one in GameWatch.
		if (string.IsNullOrEmpty(ReplayFile))
			ReplayFile = GameWatch.Instance.ReplayFile;

		if (!string.IsNullOrEmpty(ReplayFile))
		{
			// On success the recorded seed and save name replace the local ones, so the world
			// starts from the same state as the recording. On failure the game runs from Seed, and
			// nothing is recorded.
			if (ObnoVo.ReplayMgr.Instance.StartPlay(ReplayFile))
			{
				ObnoVo.World.SetRandomSeed((int)ObnoVo.ReplayMgr.Instance.Head.GetParam(ObnoVo.ReplayMgr.emHeadData.Seed));
				if (!string.IsNullOrEmpty(ObnoVo.ReplayMgr.Instance.Head.LoadFile))
					GameWatch.Instance.LoadFile = ObnoVo.ReplayMgr.Instance.Head.LoadFile;
			}
			else
			{
				KLog.Err("Replay Failed:" + ReplayFile);
				ObnoVo.World.SetRandomSeed(Seed);
			}
		}
		else
		{
			// Every run that is not a replay is recorded, and the seed written into the replay
			// head is this same Seed.
			ObnoVo.World.SetRandomSeed(Seed);
			ObnoVo.ReplayMgr.Instance.StartRecord();
		}

		// The debug LoadGame flag applies only in a test start, where it forces the TestSaveLoad
		// save.
		if (LoadGame && !GameWatch.Instance.NormalBegin)
		{
			GameWatch.Instance.LoadFile = "TestSaveLoad";
		}

		if(!string.IsNullOrEmpty(GameWatch.Instance.LoadFile) && GameWatch.Instance.LoadFile == ".Teach.")
		{
			TeachMode = true;
		}

		// NormalBegin false means a test start, which keeps the inspector debug flags.
		yield return GameStart(!GameWatch.Instance.NormalBegin);
		yield return new WaitForFixedUpdate();
		if (!string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
		{
			GameWatch.Instance.CoroutineTip = "最后的准备.";
			// For a loaded game the fog texture is rebuilt from the loaded state before the fog is
			// set running.
			MapRender.Instance.Fog.MakeTex();
		}
		MapRender.Instance.Fog.Run = true;
		GameWatch.Instance.PlayUnder("UnderWind");
		if (TeachMode)
		{
			yield return new WaitForSeconds(1f);
		}
		// Cameras open and MainManager starts running only after the world exists.
		MapCamera.Instance.OpenCameras();
		ObnoVo.MainManager.Instance.Run();
		if (!string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
			Wnd_GameMain.Instance.ShowOrUpdate();
		// The main menu window is disposed once the game is running, and a garbage collection is
		// forced after setup, before play begins.
		if (Wnd_MainMenu.Instance != null)
		{
			Wnd_MainMenu.Instance.Hide();
			Wnd_MainMenu.Instance.Dispose();
			Wnd_MainMenu.Instance = null;
		}

		GC.Collect();
		GameWatch.Instance.CoroutineTip = null;

		if (TeachMode)
		{
			ObnoVo.TeachExMgr.Instance.Test();
		}
		// Keeps the cursor inside the game window.
		Cursor.lockState = CursorLockMode.Confined;

		if (Paint)
		{
			Wnd_PaintPage.Instance.Show();
		}

		KLog.Dbg("UserKey:{0}", ObnoVo.GlobleDataMgr.Instance.GetUserKey());
	}

	/// <summary>
	/// Loads a save when GameWatch.Instance.LoadFile is set. Otherwise it creates a new world of
	/// MapSize, drops the biome's starting items, shows the intro text and rolls the starting NPCs.
	/// With test false it first overwrites the debug flags with a preset for the current mode. b
	/// holds the start time in milliseconds for the cost logs.
	/// </summary>
	public IEnumerator GameStart(bool test = false)
	{
		var world = ObnoVo.WorldMgr.Instance;
		int b = Environment.TickCount;
		if (!test)
		{
			// Build mode gets a sandbox preset: quick building and work, no events, monsters, fog
			// or needs, and one starting NPC. Every other mode resets the flags to normal play
			// with three NPCs.
			MapSize = Sizes[GameWatch.Instance.SizeLevel];
			TestMap = false;
			LogEnable = true;
			if (GameWatch.Instance.Mode != ObnoVo.g_emGameMode.Build)
			{
				QuickBuild = false;
				QuickWork = false;
				NoEvent = false;
				NoDayNight = false;
				NoMonster = false;
				NoFog = false;
				NoNeed = false;
				NoCreateNpc = false;
				BeginNpcCount = 3;
				TeachMode = false;
				GodFabao = false;
				TestItem = false;
				NoBurning = false;
				AllGod = false;
				CloseAutoSave = false;
				NoTilemap = false;
			}
			else
			{
				QuickBuild = true;
				QuickWork = true;
				NoEvent = true;
				NoDayNight = false;
				NoMonster = true;
				NoFog = true;
				NoNeed = true;
				NoCreateNpc = false;
				BeginNpcCount = 1;
				TeachMode = false;
				GodFabao = false;
				TestItem = false;
				NoBurning = true;
				AllGod = true;
				CloseAutoSave = true;
				NoTilemap = false;
			}
			T = 0f;
		}


		// The Build preset below runs after the teaching preset, so in Build mode it turns
		// TeachMode and GodFabao back off.
		if (!string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
		{
			if (GameWatch.Instance.LoadFile == ".Teach.")
			{
				NoEvent = true;
				TeachMode = true;
				GodFabao = true;
				CloseAutoSave = true;
				AllGod = true;
				NoTilemap = false;
			}
			if (GameWatch.Instance.Mode == ObnoVo.g_emGameMode.Build)
			{
				QuickBuild = true;
				QuickWork = true;
				NoEvent = true;
				NoDayNight = false;
				NoMonster = false;
				NoFog = true;
				NoNeed = true;
				NoCreateNpc = false;
				BeginNpcCount = 1;
				TeachMode = false;
				GodFabao = false;
				TestItem = false;
				NoBurning = true;
				AllGod = true;
				CloseAutoSave = true;
				NoTilemap = false;
			}
			// Error is reset before loading, so any value other than None afterwards means this
			// load failed, and the scene falls back to MainMenu.
			GameWatch.Instance.Error = g_emGameError.None;
			yield return ObnoVo.MainManager.Instance.Load();
			if (GameWatch.Instance.Error != g_emGameError.None)
			{
				SceneManager.LoadScene("MainMenu");
				yield break;
			}
			KLog.Dbg("LoadGameCost:{0}", Environment.TickCount - b);
		}
		else
		{
			// The grid must be sized before the world is created into it.
			ObnoVo.GridMgr.Inst.Init(MapSize);
			ObnoVo.MainManager.Instance.PreRun();
			yield return ObnoVo.WorldMgr.Instance.Create();
			if (!test || BeginItem)
			{
				foreach (var o in ObnoVo.WorldMgr.Instance.curWorld.map.Biomedef.BeginItem)
				{
					int count = o.Count;
					string name = o.Name;
					// A count of zero or less means a full stack: an item whose MaxStack is 50 is
					// dropped as 50.
					if (count <= 0)
						count = ObnoVo.ThingMgr.Instance.GetDef(ObnoVo.g_emThingType.Item, name).MaxStack;

					world.curWorld.map.DropItems(name, o.Stuff, count, world.curWorld.map.BornCenter, true);
				}
			}
			GameWatch.Instance.TrueQuit = true;
			yield return Wnd_GameStartDesc.ShowWait("    天苍历245年，腊月。\n    立派于月轮山的正道门派太一门，突遭外敌入侵。太一门掌教虽临阵突破金丹，但却在追击敌人时身陷绝龙阵，最终陨落。\n    是夜，太一门满门尽灭。仅有数名外门弟子在传功长老的帮助下逃出山门……", 8f);
			// In a test start with NoCreateNpc, the NPC generation window's OK handler is invoked
			// directly, with no player input.
			if (BeginNpcCount > 0)
			{
				var m = new ObnoVo.NpcRandomMechine(BeginNpcCount, true);
				if (test && NoCreateNpc)
				{
					Wnd_NpcGentrate.Instance.__clickOK(null);
				}
			}
			KLog.Dbg("CreateGameCost:{0}", Environment.TickCount - b);
		}

		if (test)
		{
			MainManager.GetManagerByType<ObnoVo.TestManager>().GameStart();
		}

		// Fog is only enabled here; Begin sets it running after the load or creation steps.
		if (!NoFog)
		{
			MapRender.Instance.Fog.multithreaded = true;
			MapRender.Instance.Fog.enabled = true;
		}
		yield break;
	}

	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime is Unity's fixed step, so the simulation advances by the
	/// same 1/30 s on each call whatever the frame rate.
	/// </summary>
	void FixedUpdate()
	{
		KCoroutine.Tick();
		if (MainManager != null)
		{
			MainManager.Step(Time.deltaTime);
			GlobleEvent.Instance.Step();
		}
	}

	/// <summary>
	/// Rendering uses the real frame time, separate from the fixed simulation step.
	/// </summary>
	void Update()
	{
		if (MainManager != null)
		{
			MainManager.Render(Time.deltaTime);
		}
		KLog.Update();
		PM.UpdateData();
	}

	public bool Destorying
	{
		get;
		private set;
	}

	/// <summary>
	/// Destorying is raised first, so code running during teardown can tell the scene is closing.
	/// The log is uninitialised last, so the final debug line is still written.
	/// </summary>
	void OnDestroy()
	{
		Destorying = true;

		ObnoVo.UIMgr.CloseUI("worldlayer", "worldlayer");
		if (MainManager != null)
		{
			MainManager.Destroy();
			MainManager = null;
		}

		RenderPool.Instance.Destroy();
		MapRender.Instance.Destroy();
		ObnoVo.GridMgr.Inst.Clear();

		KLog.Dbg("GameMain Destroy");

		KLog.UnInitialize();
		Instance = null;
	}
}
