/*
 * Carries what an update check needs: newest version, download address, notes, a forced-update
 * flag and a minimum version.
 */
namespace RALNOVIA.M3App.Models;

/// <summary>
/// 程序更新信息
/// </summary>
public class UpdateInfo
{
    public string Version { get; set; }        // 最新版本
    public string UpdateUrl { get; set; }      // 更新文件下载地址
    public string ChangeLog { get; set; }      // 更新说明
    public bool Mandatory { get; set; }        // 是否强制更新
    public string MinVersion { get; set; }     // 对应的最低系统版本
}
