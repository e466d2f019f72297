namespace RALNOVIA.M3App.Models;

/// <summary>
/// 固件文件信息
/// </summary>
internal class FirmwareFileInfo
{
    /// <summary>
    /// 分区编号
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 分区名字
    /// </summary>
    public string Name { get; set; }
}
