/*
 * Turns a raw data range into round axis limits, a round tick step and a numeric format string.
 * SetMinMaxPoints or SetMaxTicks stores its input and then runs Calculate at once, so the
 * read-only properties always reflect the latest call. Calculate rounds the span with NiceNum,
 * divides it into maxTicks - 1 intervals, rounds that step again, and then snaps the minimum and
 * maximum outward onto multiples of the step.
 */
using System;

namespace Pritatia.Efi.Controls.Chart.Model
{
    /// <summary>
    /// Ticks are calculated based on:
    /// Paul S. Heckbert's "Nice Numbers for Graph Labels" in Graphics Gems, pp 61-63. 
    /// http://tog.acm.org/resources/GraphicsGems/gems/Label.c
    /// </summary>
    public class AxisScaleMaker
    {
        private double minPoint;
        private double maxPoint;
        /// <summary>
        /// Target number of tick marks. The span is split into maxTicks - 1 intervals, so the
        /// default of 10 gives 9.
        /// </summary>
        private double maxTicks = 10;
        private double tickSpacing;
        private double range;
        private double niceMin;
        private double niceMax;

        private string format;

        public AxisScaleMaker(double min, double max)
        {
            SetMinMaxPoints(min, max);
        }

        /// <summary>
        /// Example with min 0, max 95 and 10 ticks: the span 95 rounds up to 100, and 100/9 = 11.1
        /// rounds to a step of 10. The limits then become floor(0/10)*10 = 0 and ceil(95/10)*10 =
        /// 100, with format F0.
        /// </summary>
        private void Calculate()
        {
            range = NiceNum(maxPoint - minPoint, false);
            tickSpacing = NiceNum(range / (maxTicks - 1), true);
            niceMin = Math.Floor(minPoint / tickSpacing) * tickSpacing;
            niceMax = Math.Ceiling(maxPoint / tickSpacing) * tickSpacing;
            format = NiceFormat(tickSpacing);
        }

        /// <summary>
        /// Steps of 1 or more get no decimals. Smaller steps get as many decimals as the step's own
        /// text shows, so 0.25 gives 4 - (1 + 1) = 2 and the format is F2.
        /// </summary>
        private string NiceFormat(double number)
        {
            if (number >= 1.0)
                return "F0";
            int i = number.ToString().Length - (((int)number).ToString().Length + 1);
            return string.Format("F{0}", i);
        }

        /// <summary>
        /// Splits the value into a power of ten and a fraction between 1 and 10, then swaps the
        /// fraction for 1, 2, 5 or 10. When round is true it takes the nearest of these, so 11.1
        /// gives 1 × 10 = 10. Otherwise it takes the next one at or above the fraction, so 95 gives
        /// 10 × 10 = 100.
        /// </summary>
        private double NiceNum(double range, bool round)
        {
            double exponent; /** exponent of range */
            double fraction; /** fractional part of range */
            double niceFraction; /** nice, rounded fraction */
            exponent = Math.Floor(Math.Log10(range));
            fraction = range / Math.Pow(10, exponent);
            if (round)
            {
                if (fraction < 1.5)
                    niceFraction = 1;
                else if (fraction < 3)
                    niceFraction = 2;
                else if (fraction < 7)
                    niceFraction = 5;
                else
                    niceFraction = 10;
            }
            else
            {
                if (fraction <= 1)
                    niceFraction = 1;
                else if (fraction <= 2)
                    niceFraction = 2;
                else if (fraction <= 5)
                    niceFraction = 5;
                else
                    niceFraction = 10;
            }
            return niceFraction * Math.Pow(10, exponent);
        }

        public void SetMinMaxPoints(double minPoint, double maxPoint)
        {
            this.minPoint = minPoint;
            this.maxPoint = maxPoint;
            // Equal points would give a zero span and Log10(0) in NiceNum, so the maximum is
            // pushed one unit higher.
            if (this.minPoint == this.maxPoint) this.maxPoint = this.minPoint + 1;
            Calculate();
        }

        public void SetMaxTicks(double maxTicks)
        {
            this.maxTicks = maxTicks;
            Calculate();
        }

        public double TickSpacing
        {
            get { return tickSpacing; }
        }

        public double NiceMin
        {
            get { return niceMin; }
        }

        public double MinPoint
        {
            get { return minPoint; }
        }

        public double NiceMax
        {
            get { return niceMax; }
        }

        public double MaxPoint
        {
            get { return maxPoint; }
        }

        public string Format
        {
            get { return format; }
        }
    }
}
