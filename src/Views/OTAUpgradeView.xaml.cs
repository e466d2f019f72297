/*
 * Code-behind for the OTA upgrade page. It binds its own OTAUpgradeViewModel, runs that view
 * model's Loaded command when the control loads, and copies the PasswordBox text into the view
 * model by hand, because PasswordBox.Password is not a bindable dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Views
{
    /// <summary>
    /// OTA升级页
    /// </summary>
    public partial class OTAUpgradeView : UserControl
    {
        private readonly OTAUpgradeViewModel viewModel = new OTAUpgradeViewModel();

        public OTAUpgradeView()
        {
            InitializeComponent();
            DataContext = viewModel;
            Loaded += (sender, e) => viewModel.LoadedCommand.Execute(null);
            // 登录后或登录超时后密码框清空
            PasswordInput.IsVisibleChanged += (sender, e) => PasswordInput.Clear();
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Password = PasswordInput.Password;
        }
    }
}
