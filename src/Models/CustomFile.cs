using CommunityToolkit.Mvvm.ComponentModel;

namespace RALNOVIA.M3App.Models;

/// <summary>
/// 自定义文件
/// </summary>
internal partial class CustomFile : ObservableObject
{
    /// <summary>
    /// 标题
    /// </summary>
    [ObservableProperty]
    string title;

    /// <summary>
    /// 文件名
    /// </summary>
    [ObservableProperty]
    string fileName;

    /// <summary>
    /// 文件路径
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// 目标文件名
    /// </summary>
    public string TargetFileName { get; set; }
}
