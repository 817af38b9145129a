// Stand-in for the NetVideo SDK's observable base: objects whose properties the server changes
// raise PropertyChanged with the property's name.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NetVideo
{
    public abstract class NotifyObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
