/*
 * One selectable entry of a file listing; changing IsSelected notifies bound views.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RALNOVIA.M3App.Models;

/// <summary>
/// 文件项
/// </summary>
internal class FileItem : ObservableObject
{
    /// <summary>
    /// 名称 
    /// 当文件夹时是文件名+文件数
    /// 当文件时是文件名
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 文件路径
    /// </summary>
    public string Path { get; set; }

    public bool? isSelected;

    /// <summary>
    /// 是否选中
    /// </summary>
    public bool? IsSelected
    {
        get { return isSelected; }
        // SetProperty raises PropertyChanged only when the new value differs, so setting the same
        // state again is silent.
        set { this.SetProperty(ref isSelected, value); }
    }
}
