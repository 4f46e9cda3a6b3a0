using System;
using System.IO;
using System.Reflection;
using FairyGUI;
using UnityEngine;

// Starts the game in this process as the launcher does, with the command line the Steam build is started with.
public static class Game
{
    // The map's seed is set first, as the main menu's map-seed button sets it, and the engine's random numbers (the
    // disciples a new game draws) are seeded too, so that every run plays the same game.
    public static void Start(string scene)
    {
        // Environment's cached argument array is replaced before Launcher.Start reads it, so the
        // game sees the "-st" it is started with.
        typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic)
            .SetValue(null, new[] { "Launcher", "-st" });
        GameWatch.Instance.Seed = "49589";
        UnityEngine.Random.InitState(49589);
        Launcher.Start(scene);
    }

    // Runs frames as the launcher does (or as the frame given runs them) until found gives something, at most the
    // given number of frames.
    public static T RunUntil<T>(Func<T> found, int frames, Action frame = null) where T : class
    {
        // found is checked before each frame, so a condition that already holds runs no frame at
        // all.
        for (int i = 0; i < frames; i++)
        {
            T t = found();
            if (t != null) return t;
            (frame ?? Launcher.Frame)();
        }
        // One last check after the final frame: found is called frames + 1 times, and null means
        // it never held.
        return found();
    }

    // The shown window of the kind whose frame title or text holds the given words.
    public static T FindWindow<T>(Func<T, bool> match) where T : Window
    {
        for (int i = 0; i < GRoot.inst.numChildren; i++)
        {
            T w = GRoot.inst.GetChildAt(i) as T;
            if (w != null && w.isShowing && match(w)) return w;
        }
        return null;
    }

    // The game's log: its length now, and what the game wrote to it since it had the given length.
    static readonly string Log = Path.Combine(AppContext.BaseDirectory, "logs", "ObnoVo.log");

    /// <summary>
    /// FileInfo.Length throws if the log does not exist yet.
    /// </summary>
    public static long LogLength() => new FileInfo(Log).Length;

    public static string LoggedSince(long length)
    {
        // FileShare.ReadWrite lets the file be read while the game still has it open for writing.
        using (FileStream f = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // Only bytes added after the given length are read back.
            f.Seek(length, SeekOrigin.Begin);
            return new StreamReader(f).ReadToEnd();
        }
    }
}
