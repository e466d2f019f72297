using System.Collections.Generic;

namespace RALNOVIA.M3App.Models;

/// <summary>
/// 固件OTA更新的配置文件
/// </summary>
public class OTAConfigModel
{
    /// <summary>
    /// 配置文件版本
    /// </summary>
    public string ConfigVer { get; set; }

    /// <summary>
    /// 文件数据
    /// </summary>
    public Dictionary<string, List<string>> FileData { get; set; } = new Dictionary<string, List<string>>();
}
