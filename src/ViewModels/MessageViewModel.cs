/*
 * Empty view model deriving from ViewModelBase, adding no state or behavior of its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RALNOVIA.M3App.ViewModels
{
    internal class MessageViewModel:ViewModelBase
    {
        public MessageViewModel() { }
    }
}
