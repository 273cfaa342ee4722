using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CORE.MVVM.Template.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the named property, or for the
    /// calling property when no name is given.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
