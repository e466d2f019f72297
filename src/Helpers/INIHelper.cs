/*
 * Reads and writes one key of an INI file made of plain "[section]" and "key=value" lines, as
 * Global.ReadINI and WriteINI use it. Section and key names are matched without regard to case,
 * and Write leaves every other line as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// INI文件帮助类
/// </summary>
internal static class INIHelper
{
    /// <summary>
    /// 读取键值，键不存在时返回空字符串
    /// </summary>
    /// <param name="section">节</param>
    /// <param name="key">键</param>
    /// <param name="path">文件路径</param>
    /// <returns></returns>
    public static string Read(string section, string key, string path)
    {
        var lines = File.ReadAllLines(path);
        var index = FindKey(lines, section, key, out _);
        return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
    }

    /// <summary>
    /// 写入键值：替换已有的值，或在节末尾添加键，节不存在时一并添加
    /// </summary>
    /// <param name="section">节</param>
    /// <param name="key">键</param>
    /// <param name="value">值</param>
    /// <param name="path">文件路径</param>
    public static void Write(string section, string key, string value, string path)
    {
        var lines = File.ReadAllLines(path).ToList();
        var index = FindKey(lines, section, key, out int sectionEnd);
        if (index >= 0)
        {
            lines[index] = $"{key}={value}";
        }
        else if (sectionEnd >= 0)
        {
            lines.Insert(sectionEnd, $"{key}={value}");
        }
        else
        {
            lines.Add($"[{section}]");
            lines.Add($"{key}={value}");
        }
        File.WriteAllLines(path, lines);
    }

    /// <summary>
    /// 查找键所在的行，找不到时返回-1；sectionEnd为节内最后一行之后的位置，节不存在时为-1
    /// </summary>
    private static int FindKey(IList<string> lines, string section, string key, out int sectionEnd)
    {
        sectionEnd = -1;
        bool inSection = false;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                inSection = string.Equals(line[1..^1].Trim(), section, StringComparison.OrdinalIgnoreCase);
                if (inSection) sectionEnd = i + 1;
                continue;
            }
            if (!inSection || line.Length == 0) continue;

            int eq = line.IndexOf('=');
            if (eq > 0 && string.Equals(line[..eq].Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            sectionEnd = i + 1;
        }
        return -1;
    }
}
