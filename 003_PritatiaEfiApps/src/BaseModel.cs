/*
 * Base class for observable models: setters call RaisePropChanged, which fills in the caller's
 * member name and raises PropertyChanged only when something has subscribed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Apps
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        protected void RaisePropertyChanged(string propName) => RaisePropChanged(propName);

    }
}
