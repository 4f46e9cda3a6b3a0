// The start: does what Unity does for the game's scripts and no more. It registers the two scenes the code
// names, adds the FairyGUI package InGame, loads the first scene and runs frames until the game quits or the
// frames or game seconds asked for have run.
// launcher [-st|-wg] [MainMenu|GameWorld] [--frames N] [--seconds S]; what it doesn't read goes to the game.
using System;
using System.Reflection;
using CreativeSpore.SuperTilemapEditor;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Launcher
{
    public static int Main(string[] args)
    {
        string scene = "MainMenu";
        int frames = -1;
        float seconds = -1f;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
            else if (args[i] == "MainMenu" || args[i] == "GameWorld") scene = args[i];
        }
        Start(scene);
        Run(frames, seconds);
        return 0;
    }

    // Registers the scenes, adds the UI package and loads the first scene.
    public static void Start(string scene)
    {
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        SceneManager.Register("MainMenu", BuildMainMenu);
        SceneManager.Register("GameWorld", BuildGameWorld);
        UIPackage.AddPackage("InGame");
        SceneManager.LoadScene(scene);
    }

    // Runs frames until the game quits, or for the number of frames or game seconds given (negative: no limit).
    public static void Run(int frames, float seconds)
    {
        for (int f = 0; !Engine.HasQuit && (frames < 0 || f < frames) && (seconds < 0f || Time.time < seconds); f++)
            Frame();
    }

    public static void Frame()
    {
        Engine.Frame();
        if (SceneManager.GetActiveScene().name == "GameWorld") ClosePlayersWindows();
    }

    // No one plays a headless game: a window that stops the game to wait for the player is closed, as the
    // player would close it, so that the game goes on; the topmost first, under the main window too (a talk of
    // the opening is left under it when the main window shows).
    static void ClosePlayersWindows()
    {
        if (ObnoVo.MainManager.Instance == null || ObnoVo.MainManager.Instance.Runing || Wnd_GameMain.Instance == null || !Wnd_GameMain.Instance.isShowing) return;
        for (int i = GRoot.inst.numChildren - 1; i >= 0; i--)
        {
            Window w = GRoot.inst.GetChildAt(i) as Window;
            if (w != null && w != Wnd_GameMain.Instance && w.isShowing)
            {
                w.Hide();
                return;
            }
        }
    }

    static void BuildMainMenu()
    {
        Wnd_MainMenu.Show();
    }

    // The game's scene: GameMain (a game behind the main menu, as the editor starts it, confirming its own
    // character window and putting down the biome's begin items, the colony's first food and water), the map's
    // renderer with its render objects (a tilemap for each layer of the map, and under each brush), the main
    // camera, the effect pool and the fog.
    static void BuildGameWorld()
    {
        GameObject root = new GameObject("GameMain");
        GameMain main = root.AddComponent<GameMain>();
        main.NoCreateNpc = true;
        main.BeginItem = true;
        MapRender render = Fill(new GameObject("MapRender").AddComponent<MapRender>());
        foreach (string layer in Enum.GetNames(typeof(ObnoVo.g_emTileMapType)))
            new GameObject(layer, typeof(Tilemap)).transform.SetParent(render.Tilemaps.transform);
        foreach (Component helper in new Component[] { render.Terrain1, render.Terrain2, render.LingShow, render.FloorSnowShow })
            helper.gameObject.AddComponent<Tilemap>();
        Fill(new GameObject("MapCamera").AddComponent<MapCamera>()).MainCamera.tag = "MainCamera";
        new GameObject("EffectPool").AddComponent<ObnoVo.EffectPool>();
    }

    // Gives every empty object field of a scene component a child object carrying that kind of component.
    static T Fill<T>(T c) where T : Component
    {
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.GetValue(c) != null || f.FieldType.IsAbstract) continue;
            GameObject go = new GameObject(f.Name);
            go.transform.SetParent(c.transform);
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, go);
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(c, go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType));
        }
        return c;
    }
}
