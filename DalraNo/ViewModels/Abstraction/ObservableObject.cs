using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalraNo.ViewModels.Abstraction
{
    internal abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raised after PropertyChanged on any instance, with that instance as the sender.</summary>
        public static event PropertyChangedEventHandler? AnyPropertyChanged;

        /// <summary>Raises PropertyChanged for the given property, by default the calling one.</summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            AnyPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
