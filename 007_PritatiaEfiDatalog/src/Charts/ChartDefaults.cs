/*
 * Default display settings for a charted channel and its axis, with the enum that picks the axis
 * side.
 */
using Pritatia.Efi.Datalog.Charts.Views;

namespace Pritatia.Efi.Datalog.Charts
{
    public enum AxisOrientation
    {
        Left,
        Right
    }

    public static class ChartDefaults
    {
        public const bool DefaultAutoScaling = false;
        public const bool DefaultAxisVisibility = false;
        public const AxisOrientation DefaultAxisOrientation = AxisOrientation.Left;

        /// <summary>
        /// The default colour is RGB 255, 0, 0, which is pure red.
        /// </summary>
        public const byte DefaultVColourR = 255;
        public const byte DefaultVColourG = 0;
        public const byte DefaultVColourB = 0;
        /// <summary>
        /// A standard .NET numeric format string with two decimal places, so 3.14159 shows as 3.14.
        /// </summary>
        public const string DefaultFormat = "F2";
        public const ChartLineStyle DefaultLineStyle = ChartLineStyle.Solid;
        public const DataPointStyle DefaultDataPointStyle = DataPointStyle.Circle;
        /// <summary>
        /// The default scale runs from 0 to 99999.
        /// </summary>
        public const int DefaultMax = 99999;
        public const int DefaultMin = 0;
        public const int DefaultSmoothing = 0;
        public const string DefaultUnits = "";
        public const int DefaultWeight = 1;
        public const bool DefaultVisibility = true;
    }
}
