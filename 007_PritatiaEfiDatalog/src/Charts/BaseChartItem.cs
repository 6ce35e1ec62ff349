/*
 * Gives chart items shared property-change notification: a subclass calls RaisePropChanged from a
 * setter, and the compiler fills in that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Datalog.Charts
{
    public class BaseChartItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
