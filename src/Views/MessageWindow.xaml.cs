/*
 * Shows a message box whose button labels come from the language service. The constructor sets the
 * title, the text and an optional system icon, then adds one button for each result of the
 * requested MessageBoxButton set. Clicking a button stores its result in Result and closes the
 * window. Closing the window any other way leaves Result at None.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using RALNOVIA.M3App.Common;

namespace RALNOVIA.M3App.Views
{
    /// <summary>
    /// 消息对话框
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// 点击的按钮，直接关闭窗口时为None
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public MessageWindow(string messageBoxText, string caption, MessageBoxButton? button, MessageBoxImage? icon)
        {
            InitializeComponent();
            // A null caption gives an empty title.
            Title = caption ?? "";
            MessageText.Text = messageBoxText;

            // 显示对应的系统图标，None时不显示
            var systemIcon = icon switch
            {
                MessageBoxImage.Error => System.Drawing.SystemIcons.Error,
                MessageBoxImage.Question => System.Drawing.SystemIcons.Question,
                MessageBoxImage.Warning => System.Drawing.SystemIcons.Warning,
                MessageBoxImage.Information => System.Drawing.SystemIcons.Information,
                _ => null
            };
            if (systemIcon != null)
            {
                // Converts the GDI icon handle into a WPF BitmapSource at the icon's full size,
                // since Int32Rect.Empty selects the whole image.
                IconImage.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                IconImage.Visibility = Visibility.Visible;
            }

            // A null button set is shown as OK alone. Buttons appear in the order they are added,
            // so YesNoCancel gives Yes, No and Cancel from left to right.
            switch (button ?? MessageBoxButton.OK)
            {
                case MessageBoxButton.OK:
                    AddButton(Const.P0010, MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton(Const.P0010, MessageBoxResult.OK);
                    AddButton(Const.P0011, MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(Const.P0012, MessageBoxResult.Yes);
                    AddButton(Const.P0013, MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(Const.P0012, MessageBoxResult.Yes);
                    AddButton(Const.P0013, MessageBoxResult.No);
                    AddButton(Const.P0011, MessageBoxResult.Cancel);
                    break;
            }
        }

        /// <summary>
        /// 添加按钮，点击时记录结果并关闭
        /// </summary>
        private void AddButton(string key, MessageBoxResult result)
        {
            // The label is looked up once, when the button is created, so a language change while
            // the window is open does not relabel it. The left margin of 8 spaces the buttons
            // apart.
            var button = new Button { Content = Global.GetLanguageValue(key), MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (sender, e) =>
            {
                Result = result;
                Close();
            };
            ButtonPanel.Children.Add(button);
        }
    }
}
