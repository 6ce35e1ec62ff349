/*
 * Extends a line series with three companion series, for compare, percent and delta views, plus a
 * table row number. The constructor names each companion after the primary series with a distinct
 * suffix and marks it as a secondary line. For example, "Temp" yields "Temp_CompareView".
 */
using Pritatia.Efi.Primitives;
namespace Pritatia.Efi.Controls.Chart.Model
{
    public class ComparisonLineSeries : LineSeries
    {
        public ComparisonLineSeries(string primaryLineSeriesName) :
            base()
        {
            SeriesName = primaryLineSeriesName;

            CompareValueLine = new LineSeries();
            CompareValueLine.SeriesName = SeriesName + "_CompareView";
            CompareValueLine.TypeOfLine = LineType.Secondary;

            PercentValueLine = new LineSeries();
            PercentValueLine.SeriesName = SeriesName + "_PercentView";
            PercentValueLine.TypeOfLine = LineType.Secondary;

            DeltaValueLine = new LineSeries();
            DeltaValueLine.SeriesName = SeriesName + "_DeltaView";
            DeltaValueLine.TypeOfLine = LineType.Secondary;
        }

        /// <summary>
        /// These setters can replace the companions after construction, and a replacement does not
        /// get the suffixed name or Secondary type unless the caller sets them.
        /// </summary>
        public LineSeries CompareValueLine { get; set; }

        public LineSeries PercentValueLine { get; set; }

        public LineSeries DeltaValueLine { get; set; }

        public int TableRow { get; set; } 
    }
}
