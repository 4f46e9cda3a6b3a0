/*
 * Builds KTabObject tables either from a file under the data folder or from text already in
 * memory. A missing file is logged and gives an empty table with Row 0, not null.
 */
using System.IO;
using System.Text;

/// <summary>
/// 读取制表符分隔的表格文本（第 1 行为列名）
/// </summary>
public static class KTabReader
{
    /// <summary>
    /// 打开数据目录下的表格文件
    /// </summary>
    public static KTabObject Open(string path, Encoding encoding = null)
    {
        string file = GFileUtil.LocateFile(path);
        if (!File.Exists(file))
        {
            KLog.Err("KTabReader: file not found " + file);
            return new KTabObject(string.Empty);
        }
        return new KTabObject(File.ReadAllText(file, encoding ?? Encoding.UTF8));
    }

    /// <summary>
    /// 从文本建表；文本已解码，encoding 只用来去掉它的字节序标记
    /// </summary>
    public static KTabObject OpenString(string text, Encoding encoding = null)
    {
        if (text == null)
            text = string.Empty;
        // The preamble is decoded as text; for UTF-8 this is U+FEFF, so either this step or the
        // TrimStart below removes a leading byte-order mark.
        string preamble = (encoding ?? Encoding.UTF8).GetString((encoding ?? Encoding.UTF8).GetPreamble());
        if (preamble.Length > 0 && text.StartsWith(preamble, System.StringComparison.Ordinal))
            text = text.Substring(preamble.Length);
        return new KTabObject(text.TrimStart('\uFEFF'));
    }
}
