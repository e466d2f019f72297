/*
 * Base for view models. Derived classes override Loaded and UnLoaded, which the generated commands
 * expose for views to run; the defaults complete at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace RALNOVIA.M3App.ViewModels
{
	public partial class ViewModelBase : ObservableObject
	{
		[ObservableProperty]
		private bool isLoad;

		[RelayCommand]
		public virtual Task Loaded()
		{
			return Task.CompletedTask;
		}

		[RelayCommand]
		public virtual Task UnLoaded()
		{
			return Task.CompletedTask;
		}
	}
}
