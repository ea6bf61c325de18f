using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalraNo.ViewModels.Abstraction
{
    internal abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raises PropertyChanged for the given property, by default the calling one.</summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
