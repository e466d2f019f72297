/*
 * Drives the device through the adb.exe shipped beside the application. Each public method only
 * builds an argument string and awaits SendCmd. SendCmd runs adb on a pool thread, waits for all
 * its output and turns it into a CmdResult of Succeed, Failed or Error. File methods share
 * basePath, so their paths are relative to it. Arguments read by the device shell are quoted by
 * ShellQuote, while push and pull paths are quoted for adb itself.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// 安卓调试桥接工具类
/// </summary>
internal class AdbHelper
{
    /// <summary>
    /// Ends with a slash and is joined by plain concatenation, so callers pass paths such as
    /// "log/a.txt" with no leading slash, giving /storage/emulated/0/M3/log/a.txt.
    /// </summary>
    static string basePath = "/storage/emulated/0/M3/";//设备路径
    /// <summary>
    /// 查询版本
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> QueryVersion()
    {
        // The double quotes hand the whole pipeline to the device shell, so grep runs on the
        // device and Data holds only the versionName line.
        return await SendCmd("shell \"dumpsys package com.yf.cyw|grep versionName\"");
    }
    /// <summary>
    /// 安装程序
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> Install(string path)
    {
        return await SendCmd("install \"" + path + "\"");
    }
    /// <summary>
    /// 查询文件
    /// </summary>
    /// <param name="devicePath"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> Query(string devicePath)
    {
        // Quoting is needed because adb passes everything after shell to the device shell, which
        // would otherwise split a path at spaces.
        return await SendCmd("shell ls " + ShellQuote(basePath + devicePath));
    }
    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> Delete(string path)
    {
        // rm -rf deletes a folder together with its contents and stays silent when the path is
        // absent.
        return await SendCmd("shell rm -rf " + ShellQuote(basePath + path) + " ");
    }
    /// <summary>
    /// 拉取文件
    /// </summary>
    /// <param name="localPath"></param>
    /// <param name="devicePath"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> Pull(string localPath, string devicePath)
    {
        return await SendCmd($"pull \"{basePath + devicePath}\" \"{localPath}\"");
    }
    /// <summary>
    /// 推送文件
    /// </summary>
    /// <param name="localPath"></param>
    /// <param name="devicePath"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> Push(string localPath, string devicePath)
    {
        return await SendCmd($"push \"{localPath}\" \"{basePath + devicePath}\" ");
    }
    /// <summary>
    /// 清理应用程序
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> Clear()
    {
        return await SendCmd("shell pm clear com.yf.cyw");
    }
    /// <summary>
    /// 和存储单元同步文件
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> Sync()
    {
        return await SendCmd("shell sync");
    }
    /// <summary>
    /// 重启
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> Reboot()
    {
        return await SendCmd("reboot");
    }
    /// <summary>
    /// 进入烧录模式
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> RebootLoader()
    {
        return await SendCmd("reboot loader");
    }

    /// <summary>
    /// 为设备端shell转义路径
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string ShellQuote(string value)
    {
        // Wraps the text in single quotes, turns each inner ' into '\'' and drops double quotes;
        // for example it's becomes 'it'\''s', and null becomes ''.
        return "'" + (value ?? string.Empty).Replace("'", "'\\''").Replace("\"", "") + "'";
    }

    /// <summary>
    /// 发送命令
    /// </summary>
    /// <param name="arguments"></param>
    /// <returns></returns>
    internal static async Task<CmdResult> SendCmd(string arguments)
    {
        return await Task.Run(() =>
        {
            try
            {
                Process dp = new Process();
                // If adb.exe is missing from the adb folder, Start throws and the catch returns
                // Error.
                dp.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb", "adb.exe");
                dp.StartInfo.Arguments = arguments;
                dp.StartInfo.UseShellExecute = false;
                dp.StartInfo.RedirectStandardInput = true;
                dp.StartInfo.RedirectStandardOutput = true;
                dp.StartInfo.RedirectStandardError = true;
                dp.StartInfo.CreateNoWindow = true;
                dp.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                dp.StartInfo.StandardErrorEncoding = Encoding.UTF8;
                dp.Start();

                var outputData = dp.StandardOutput.ReadToEnd();
                var errorData = dp.StandardError.ReadToEnd();

                dp.Close();
                var code = CmdErrCode.Succeed;
                // Any standard-error text, or output starting with adb's error prefix, marks the
                // command Failed; the exit code is not checked.
                if (!string.IsNullOrEmpty(errorData) || outputData.StartsWith("adb: error: "))
                {
                    code = CmdErrCode.Failed;
                }
                return new CmdResult(code, outputData, errorData);
            }
            catch (Exception ex)
            {
                // Error means adb could not be run at all; Data is empty and Message holds the
                // exception text.
                return new CmdResult(CmdErrCode.Error, "", ex.Message);
            }
        });
    }
}
