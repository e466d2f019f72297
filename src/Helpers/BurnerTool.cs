/*
 * Drives the device in burn mode through upgrade_tool.exe from the tools folder: ul writes a boot
 * loader, di writes a partition image, ld lists devices and rd resets. Every method builds an
 * argument string and awaits SendCmd. SendCmd runs the tool on a pool thread and wraps its output
 * in a CmdResult.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// 烧录工具（Windows烧录模式专用）
/// </summary>
internal class BurnerTool
{
    /// <summary>
    /// 写入引导文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    internal static async Task<CmdResult> WriteLoader(string filePath)
    {
        // The double quotes keep a path with spaces together as one argument.
        return await SendCmd("ul \"" + filePath + "\" -noreset");
    }
    /// <summary>
    /// 写入镜像文件
    /// </summary>
    /// <param name="areaName">分区名字</param>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    internal static async Task<CmdResult> WriteImg(string areaName, string filePath)
    {
        // di -boot ./Image/boot.img
        return await SendCmd($"di -{areaName} \"{filePath}\"");
    }
    /// <summary>
    /// 查询连接的设备
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> QueryDevice()
    {
        // The device list comes back as text in Data for the caller to read.
        return await SendCmd("ld");
    }
    /// <summary>
    /// 重置设备
    /// </summary>
    /// <returns></returns>
    internal static async Task<CmdResult> ResetDevice()
    {
        return await SendCmd("rd");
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
                dp.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "upgrade_tool.exe");
                dp.StartInfo.Arguments = arguments;
                dp.StartInfo.UseShellExecute = false;
                dp.StartInfo.RedirectStandardInput = true;
                dp.StartInfo.RedirectStandardOutput = true;
                dp.StartInfo.RedirectStandardError = true;
                dp.StartInfo.CreateNoWindow = true;
                dp.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                dp.StartInfo.StandardErrorEncoding = Encoding.UTF8;
                dp.Start();

                // Both streams are read to the end, so the call returns only after the tool has
                // finished writing.
                var outputData = dp.StandardOutput.ReadToEnd();
                var errorData = dp.StandardError.ReadToEnd();

                dp.Close();
                var code = CmdErrCode.Succeed;
                // Only standard-error text marks Failed; unlike AdbHelper, an error message on
                // standard output still counts as Succeed.
                if (!string.IsNullOrEmpty(errorData))
                {
                    code = CmdErrCode.Failed;
                }
                return new CmdResult(code, outputData, errorData);
            }
            catch (Exception ex)
            {
                return new CmdResult(CmdErrCode.Error, "", ex.Message);
            }
        });
    }
}
