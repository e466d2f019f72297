/*
 * Copies a directory tree, recursing into each subfolder and overwriting files already at the
 * target.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// 文件帮助类
/// </summary>
internal class FileHelper
{
    /// <summary>
    /// 复制目录
    /// </summary>
    /// <param name="sourceDir">源目录</param>
    /// <param name="targetDir">目标目录</param>
    public static void CopyDirectory(string sourceDir, string targetDir)
    {
        // 创建DirectoryInfo对象
        DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDir);

        // 确保源目录存在
        if (!sourceDirInfo.Exists)
        {
            // A missing source fails before anything is created at the target.
            throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourceDir}");
        }

        // 获取所有子目录
        DirectoryInfo[] directories = sourceDirInfo.GetDirectories();

        // 确保目标目录存在，不存在则创建
        if (!Directory.Exists(targetDir))
        {
            // Subfolders were listed before this point, so a target created directly inside the
            // source is not copied into itself at this level.
            Directory.CreateDirectory(targetDir);
        }

        // 复制文件
        foreach (FileInfo file in sourceDirInfo.GetFiles())
        {
            string targetFilePath = Path.Combine(targetDir, file.Name);
            // overwrite: true replaces existing target files instead of throwing.
            file.CopyTo(targetFilePath, overwrite: true);
        }

        // 递归复制子目录
        foreach (DirectoryInfo directory in directories)
        {
            string targetSubDir = Path.Combine(targetDir, directory.Name);
            CopyDirectory(directory.FullName, targetSubDir);
        }
    }
}
