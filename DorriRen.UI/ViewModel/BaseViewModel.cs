/*
 * Gives the MvvmLight view model base a Title that only subclasses can set.
 */
using GalaSoft.MvvmLight;

namespace DorriRen.UI.ViewModel
{
    public abstract class BaseViewModel : ViewModelBase
    {
        public string Title { get; protected set; }
    }
}
