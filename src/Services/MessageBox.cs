/*
 * Shows a modal MessageWindow and returns the result that the window holds after it closes. The
 * owner is the given window or, if none is given, the application's main window. InvokeShow runs
 * the same call on the application dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using RALNOVIA.M3App.Views;

namespace RALNOVIA.M3App.Services
{
	public sealed class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText, string caption = null, MessageBoxButton? button = null, MessageBoxImage? icon = null, Window owner = null)
		{
			var window = new MessageWindow(messageBoxText, caption, button, icon)
			{
				Owner = owner ?? Application.Current.MainWindow
			};
			window.ShowDialog();

			return window.Result;
		}

		public static MessageBoxResult InvokeShow(string messageBoxText, string caption = null, MessageBoxButton? button = null, MessageBoxImage? icon = null, Window owner = null)
		{
			var result = MessageBoxResult.None;
			// Dispatcher.Invoke blocks until the dialog closes, so a background thread gets the
			// result it needs.
			Application.Current.Dispatcher.Invoke(() =>
			{
				result = Show(messageBoxText, caption, button, icon, owner);
			});

			return result;
		}
	}
}
