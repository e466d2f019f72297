/*
 * Declares a view model that adds no state or behaviour to ViewModelBase.
 */
namespace RALNOVIA.M3App.ViewModels
{
    internal class TypeDescViewModel : ViewModelBase
	{
		public TypeDescViewModel()
		{
		}
	}
}
