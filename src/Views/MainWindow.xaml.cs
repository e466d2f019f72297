/*
 * Creates the main window with a MainViewModel as its DataContext, and runs that view model's
 * Loaded command once the window has loaded.
 */
using System.Windows;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Views
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
            Loaded += (sender, e) => ((ViewModelBase)DataContext).LoadedCommand.Execute(null);
        }
    }
}
