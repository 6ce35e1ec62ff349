/*
 * Holds the settings for one chart axis, with separate display ranges and tick steps for the
 * primary and secondary scales, plus flags for grid, auto-scaling, editing and visibility. Each
 * property reads and writes its backing field directly and does no validation or change
 * notification, so every new value takes effect exactly as set.
 */
using Prism.Mvvm;

namespace Pritatia.Efi.Controls.Chart.Model
{
    public class Axis
    {
        private bool isGrid = false;
        private bool isAutoScale = false;
        /// <summary>
        /// Min and Max are separate from the DisplayMin/DisplayMax pair, so the data limits and the
        /// shown window can differ.
        /// </summary>
        private double min;
        private double max = 100;
        private double displayMin = 100;
        private double displayMax;
        /// <summary>
        /// Secondary display bounds and tick keep their own state and do not follow the primary
        /// ones.
        /// </summary>
        private double displayMinSecondary = 100;
        private double displayMaxSecondary;
        private string label;
        private string units;
        /// <summary>
        /// Tick step starts at 1 unit for both scales until a caller sets another.
        /// </summary>
        private double tick  =1; 
        private double tickSecondary = 1;
        /// <summary>
        /// New axes start editable and visible, with grid and auto-scale off.
        /// </summary>
        private bool isEditable = true;
        private bool isVisible = true;
        public double Tick
        {
            get { return tick; }
            set { tick = value; }
        }

        public double TickSecondary
        {
            get { return tickSecondary; }
            set { tickSecondary = value; }
        }
        public double Min
        {
            get { return min; }
            set { min = value; }
        }
        public double Max
        {
            get { return max; }
            set { max = value; }
        }
        public double DisplayMin
        {
            get { return displayMin; }
            set { displayMin = value; }
        }
        public double DisplayMax
        {
            get { return displayMax; }
            set { displayMax = value; }
        }
        public double DisplayMinSecondary
        {
            get { return displayMinSecondary; }
            set { displayMinSecondary = value; }
        }
        public double DisplayMaxSecondary
        {
            get { return displayMaxSecondary; }
            set { displayMaxSecondary = value; }
        }
        public bool IsGrid
        {
            get { return isGrid; }
            set { isGrid = value; }
        }
        public bool IsAutoScale
        {
            get { return isAutoScale; }
            set { isAutoScale = value; }
        }
        public string Label
        {
            get { return label; }
            set { label = value; }
        }
        public string Units
        {
            get { return units; }
            set { units = value; }
        }
        public bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
    }
}
