/*
 * Client update window. The caller must set DataContext to a ViewModelBase before the window
 * loads, because the Loaded handler casts DataContext and runs its Loaded command.
 */
using System.Windows;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Views
{
    /// <summary>
    /// 客户端更新窗口，DataContext 为 UpdateViewModel
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => ((ViewModelBase)DataContext).LoadedCommand.Execute(null);
        }
    }
}
