/*
 * Parses tab-separated text into rows of cells, removing the quotes around quoted cells, and maps
 * header names to 1-based column numbers. GetValue reads a cell by row and by column number or
 * name, converting it to T. It returns the given default when the row, column or cell is missing
 * or empty, or when conversion fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// 表格数据：行、列都从 1 开始，第 1 行是列名
/// </summary>
public class KTabObject
{
    /// <summary>
    /// Index 0 holds the header, so public row 1 is the header and data starts at row 2.
    /// </summary>
    private List<string[]> m_lisRows = new List<string[]>();
    /// <summary>
    /// Blank header names are skipped, and for duplicated names the first column wins.
    /// </summary>
    private Dictionary<string, int> m_mapColumns = new Dictionary<string, int>();

    public KTabObject(string text)
    {
        string[] lines = text.Split('\n');
        int last = lines.Length - 1;
        // Only trailing blank lines are dropped; a blank line in the middle stays as a row with
        // one empty cell.
        while (last >= 0 && lines[last].Trim().Length == 0)
            last--;
        for (int i = 0; i <= last; i++)
        {
            // Stripping '\r' lets CRLF files parse; the cells themselves are not trimmed.
            string[] cells = lines[i].TrimEnd('\r').Split('\t');
            for (int c = 0; c < cells.Length; c++)
            {
                string s = cells[c];
                // The cell "a""b" wrapped in quotes becomes a"b. Splitting happens before
                // unquoting, so a tab inside quotes still splits the cell.
                if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                    cells[c] = s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
            }
            m_lisRows.Add(cells);
        }
        if (m_lisRows.Count > 0)
        {
            string[] head = m_lisRows[0];
            for (int c = 0; c < head.Length; c++)
            {
                string name = head[c].Trim();
                if (name.Length > 0 && !m_mapColumns.ContainsKey(name))
                    m_mapColumns.Add(name, c + 1);
            }
        }
    }

    /// <summary>
    /// 行数（含列名行）
    /// </summary>
    public int Row
    {
        get { return m_lisRows.Count; }
    }

    public int ColumnCount
    {
        // This counts the header cells; data rows may be longer or shorter.
        get { return m_lisRows.Count > 0 ? m_lisRows[0].Length : 0; }
    }

    /// <summary>
    /// 列名对应的列号，没有该列时为 0
    /// </summary>
    public int GetColumnNumber(string name)
    {
        int c;
        if (name != null && m_mapColumns.TryGetValue(name, out c))
            return c;
        return 0;
    }

    public T GetValue<T>(int row, string column, T def = default(T))
    {
        return GetValue<T>(row, GetColumnNumber(column), def);
    }

    public T GetValue<T>(int row, int column, T def = default(T))
    {
        // An unknown column name maps to 0 and therefore returns the default.
        if (row < 1 || row > m_lisRows.Count || column < 1)
            return def;
        string[] cells = m_lisRows[row - 1];
        if (column > cells.Length)
            return def;
        string s = cells[column - 1];
        // An empty cell gives the default even when T is string.
        if (string.IsNullOrEmpty(s))
            return def;
        try
        {
            Type t = typeof(T);
            // Strings come back untrimmed; every other type is trimmed before parsing.
            if (t == typeof(string))
                return (T)(object)s;
            s = s.Trim();
            if (t.IsEnum)
                return (T)Enum.Parse(t, s, true);
            // Any value other than "1" or "true" (any case) gives false, not the default.
            if (t == typeof(bool))
                return (T)(object)(s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
            // Parsing through double truncates: "3.7" gives 3 and "1e3" gives 1000.
            if (t == typeof(int))
                return (T)(object)(int)double.Parse(s, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return def;
        }
    }
}
