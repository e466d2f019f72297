/*
 * Creates the firmware update page with a new UpdateFileViewModel as its DataContext, and runs
 * that view model's Loaded command once the page has loaded.
 */
using System.Windows.Controls;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Views
{
    /// <summary>
    /// 固件更新页
    /// </summary>
    public partial class UpdateFileView : UserControl
    {
        public UpdateFileView()
        {
            InitializeComponent();
            DataContext = new UpdateFileViewModel();
            Loaded += (sender, e) => ((ViewModelBase)DataContext).LoadedCommand.Execute(null);
        }
    }
}
