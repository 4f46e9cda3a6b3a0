/*
 * Maps paths onto a data folder beside the program's base directory and reads UTF-8 text from it.
 * Backslashes become forward slashes, so comparisons against the root work on any platform.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// 文件工具：游戏数据都在程序目录下的 data 文件夹中
/// </summary>
public static class GFileUtil
{
    private static string DataRoot
    {
        // The root is recomputed on every read and always ends with "/".
        get { return Path.Combine(AppContext.BaseDirectory, "data").Replace('\\', '/') + "/"; }
    }

    /// <summary>
    /// 数据目录下文件或文件夹的完整路径；已是完整路径的原样返回
    /// </summary>
    public static string LocateFile(string path)
    {
        if (string.IsNullOrEmpty(path))
            return DataRoot;
        path = path.Replace('\\', '/');
        // A drive-rooted path such as C:/x, or one already under the data root, is returned
        // unchanged.
        if (path.StartsWith(DataRoot, StringComparison.Ordinal) || (Path.IsPathRooted(path) && !path.StartsWith("/", StringComparison.Ordinal)))
            return path;
        // A "/"-rooted path is kept only if it exists on disk; otherwise "/Settings/a.txt" falls
        // through and becomes DataRoot + "Settings/a.txt".
        if (path.StartsWith("/", StringComparison.Ordinal) && (File.Exists(path) || Directory.Exists(path)))
            return path;
        return DataRoot + path.TrimStart('/');
    }

    /// <summary>
    /// 读取文本文件（路径可相对数据目录），文件不存在时返回空串，log 为真时记错误
    /// </summary>
    public static string ReadTXT(string path, bool log = true)
    {
        string file = LocateFile(path);
        if (!File.Exists(file))
        {
            if (log)
                KLog.Err("ReadTXT: file not found " + file);
            return string.Empty;
        }
        return File.ReadAllText(file, Encoding.UTF8);
    }
}
