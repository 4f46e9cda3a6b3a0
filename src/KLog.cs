/*
 * Writes timestamped log lines to the console and to an append-mode file, each target filtered by
 * its own minimum level. Settings, the writer and the buffer are guarded by one lock. The file is
 * opened lazily on the first file write or flush. In buffered mode, lines wait in memory until
 * Update or UnInitialize writes them out. A process-exit hook flushes and closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 日志：写到控制台和 logs 目录下的文件；SimpleInit 之前也可使用（用默认设置）
/// </summary>
public static class KLog
{
    /// <summary>
    /// Serialises console output, file writes, buffer changes and SimpleInit.
    /// </summary>
    private static readonly object m_Lock = new object();
    private static string m_szName = "ObnoVo";
    private static string m_szFolder = "logs";
    private static bool m_bConsole = true;
    private static KLogLevel m_eConsoleLevel = KLogLevel.All;
    private static bool m_bFile = true;
    private static KLogLevel m_eFileLevel = KLogLevel.Info;
    private static bool m_bBuffered;
    private static StreamWriter m_Writer;
    /// <summary>
    /// Set after an open fails, so later lines skip the file instead of retrying. SimpleInit clears
    /// it.
    /// </summary>
    private static bool m_bFileFailed;
    /// <summary>
    /// Keeps the process-exit hook from being added again when the file is reopened after
    /// SimpleInit.
    /// </summary>
    private static bool m_bExitHooked;
    private static List<string> m_lisBuffer = new List<string>();

    /// <summary>
    /// name 日志文件名，folder 目录（相对程序目录），buffered 为真时文件内容在 Update 时写出
    /// </summary>
    public static void SimpleInit(string name, string folder, bool console, KLogLevel consolelevel, bool file, KLogLevel filelevel, bool buffered)
    {
        lock (m_Lock)
        {
            // Closing first makes the new name and folder apply on the next write. Lines still
            // buffered are not cleared, so they go to the new file.
            CloseFile();
            m_szName = string.IsNullOrEmpty(name) ? "ObnoVo" : name;
            m_szFolder = string.IsNullOrEmpty(folder) ? "logs" : folder;
            m_bConsole = console;
            m_eConsoleLevel = consolelevel;
            m_bFile = file;
            m_eFileLevel = filelevel;
            m_bBuffered = buffered;
            m_bFileFailed = false;
        }
    }

    public static void Log(string format, params object[] args)
    {
        Log(KLogLevel.Log, format, args);
    }

    public static void Log(KLogLevel level, string format, params object[] args)
    {
        // With the defaults (console All, file Info), a Debug line reaches only the console, while
        // Info and above reach both.
        bool toconsole = m_bConsole && level >= m_eConsoleLevel;
        bool tofile = m_bFile && level >= m_eFileLevel;
        if (!toconsole && !tofile)
            return;
        string text = format;
        if (args != null && args.Length > 0 && format != null)
        {
            try
            {
                // A bad format string is not fatal: "{1}" with the single argument x logs "{1} x".
                text = string.Format(format, args);
            }
            catch (FormatException)
            {
                text = format + " " + string.Join(",", args);
            }
        }
        // Uses local time with milliseconds; the level prints by name.
        string line = string.Format("[{0:HH:mm:ss.fff}][{1}] {2}", DateTime.Now, level, text);
        lock (m_Lock)
        {
            if (toconsole)
            {
                // Only Err (also named Error) is the top level, so only errors go to standard
                // error.
                if (level >= KLogLevel.Err)
                    Console.Error.WriteLine(line);
                else
                    Console.WriteLine(line);
            }
            if (tofile)
            {
                // A buffered line does not open the file; that happens at the next flush.
                if (m_bBuffered)
                    m_lisBuffer.Add(line);
                else if (OpenFile())
                    m_Writer.WriteLine(line);
            }
        }
    }

    public static void Err(string format, params object[] args)
    {
        Log(KLogLevel.Err, format, args);
    }

    public static void Warn(string format, params object[] args)
    {
        Log(KLogLevel.Warn, format, args);
    }

    public static void Dbg(string format, params object[] args)
    {
        Log(KLogLevel.Debug, format, args);
    }

    /// <summary>
    /// 每帧调用：写出缓存的日志
    /// </summary>
    public static void Update()
    {
        lock (m_Lock)
        {
            Flush();
        }
    }

    public static void UnInitialize()
    {
        lock (m_Lock)
        {
            Flush();
            CloseFile();
        }
    }

    private static void Flush()
    {
        if (m_lisBuffer.Count > 0 && OpenFile())
        {
            for (int i = 0; i < m_lisBuffer.Count; i++)
                m_Writer.WriteLine(m_lisBuffer[i]);
        }
        // The buffer is cleared even when the file cannot open, so those lines are dropped instead
        // of piling up.
        m_lisBuffer.Clear();
        if (m_Writer != null)
            m_Writer.Flush();
    }

    private static bool OpenFile()
    {
        if (m_Writer != null)
            return true;
        if (m_bFileFailed)
            return false;
        try
        {
            string dir = m_szFolder;
            if (!Path.IsPathRooted(dir))
                dir = Path.Combine(AppContext.BaseDirectory, dir);
            Directory.CreateDirectory(dir);
            // Append keeps earlier runs' logs. FileShare.ReadWrite lets other processes read the
            // file while it is open.
            m_Writer = new StreamWriter(new FileStream(Path.Combine(dir, m_szName + ".log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            // Unbuffered mode flushes every line; buffered mode relies on Flush.
            m_Writer.AutoFlush = !m_bBuffered;
            if (!m_bExitHooked)
            {
                m_bExitHooked = true;
                // Makes sure buffered lines reach the file when the process exits.
                AppDomain.CurrentDomain.ProcessExit += (s, e) => UnInitialize();
            }
            return true;
        }
        catch (Exception e)
        {
            m_bFileFailed = true;
            Console.Error.WriteLine("KLog: can't open log file: " + e.Message);
            return false;
        }
    }

    private static void CloseFile()
    {
        if (m_Writer != null)
        {
            m_Writer.Flush();
            m_Writer.Dispose();
            m_Writer = null;
        }
    }
}
