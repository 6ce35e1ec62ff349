/*
 * Holds a bindable readout of one channel at a navigation point: its label, brush, value, sample
 * time and cursor time.
 */
using System.Windows.Media;

namespace Pritatia.Efi.Datalog.Charts
{
    public class LogNavigationInformation : BaseChartItem
    {
        private string _label;

        private SolidColorBrush _color;

        private double _time;

        private double _cursorTime;

        private double _value;

        /// <summary>
        /// Copies the series label and builds a new brush from its color, so series.Color must
        /// carry a value.
        /// </summary>
        public void SetSeries(IChartableChannel series)
        {
            Label = series.Label;
            Color = new SolidColorBrush(series.Color.Value);
        }

        /// <summary>
        /// Setters other than Color raise PropertyChanged only when the value actually changes.
        /// </summary>
        public string Label
        {
            get => _label; set
            {
                if(_label != value)
                {
                    _label = value;
                    RaisePropChanged();
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one raises the change event even when the same brush is
        /// assigned again.
        /// </summary>
        public SolidColorBrush Color
        {
            get => _color; set
            {
                _color = value;
                RaisePropChanged();
            }
        }
        public double Time
        {
            get => _time;
            set
            {
                if(_time != value)
                {
                    _time = value;
                    RaisePropChanged();
                }
            }
        }
        public double CursorTime
        {
            get => _cursorTime;
            set
            {
                if(_cursorTime != value)
                {
                    _cursorTime = value;
                    RaisePropChanged();
                }
            }
        }
        public double Value
        {
            get => _value;
            set
            {
                if(_value != value)
                {
                    _value = value;
                    RaisePropChanged();
                }
            }             
        }

        /// <summary>
        /// For example, label RPM, value 3000, time 12.5 and cursor 12.4 give "Channel:RPM 3000 @
        /// 12.5 [12.4]", with numbers in the current culture's format.
        /// </summary>
        public override string ToString()
            => "Channel:" + Label + " " + Value.ToString() + " @ " + Time.ToString() + " [" + CursorTime.ToString() + "]";
    }
}
