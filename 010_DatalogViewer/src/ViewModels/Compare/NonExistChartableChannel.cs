/*
 * Represents a channel that one compared log lacks, so that log's position in a comparison group
 * still holds an entry. Its only real state is the id and index given at construction, plus the
 * settable current sample, statistics and selection flag. Every display property returns a fixed
 * value and discards assignments. As a result the entry reads as not visible, with no colour,
 * style, scale, units or format. Its label is derived from its index.
 */
using Pritatia.Efi.Datalog.Charts;
using System;
using System.Windows.Media;

namespace DatalogViewer.ViewModels.Compare
{
    public class NonExistChartableChannel : IChartableChannel
    {
        /// <summary>
        /// CurrentSample, Statistics and IsSelected are the only properties that keep what is
        /// assigned to them.
        /// </summary>
        public double CurrentSample { get; set; }

        /// <summary>
        /// Id is the channel this stands in for.
        /// </summary>
        public NonExistChartableChannel(uint chId, int index)
        {
            Id = chId;
            Index = index;
        }

        public SeriesStatistics Statistics { get; set; }

        public uint Id { get; }

        public int Index { get; }

        /// <summary>
        /// Built from Index on each read, so index 2 gives "Does Not Exist in 2". Assignments are
        /// dropped, so it cannot be renamed.
        /// </summary>
        public string Label
        {
            get
            {
                return $"Does Not Exist in {this.Index}";
            }
            set
            {
                //Pass
            }
        }

        /// <summary>
        /// Always reads false, whatever is assigned.
        /// </summary>
        public bool? Visible
        {
            get
            {
                return false;
            }
            set
            {
                //Pass
            }
        }

        /// <summary>
        /// This and every property below, except IsSelected, reads null, meaning no value is set,
        /// and ignores writes.
        /// </summary>
        public Color? Color
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public ChartLineStyle? LineStyle
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public DataPointStyle? PointStyle
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public int? Weight
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public int? Smoothing
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public double? Min
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public double? Max
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public string Units
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public string Format
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public bool IsSelected { get; set; }

        public bool? AxisVisible
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        public bool? AutoScale
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }

        /// <summary>
        /// The property shares its name with its enum type.
        /// </summary>
        public AxisOrientation? AxisOrientation
        {
            get
            {
                return null;
            }
            set
            {
                //Pass
            }
        }
    }
}
