/*
 * Resolves channel status values to display styling and records status changes for each channel.
 * StatusResource maps one row of the status query to color, label and description through
 * DbFieldName attributes. ChannelStatusCollection caches one resource per status value and loads
 * it from the product database on first use. When nothing is found or the query fails, it
 * substitutes gray for status 0 and yellow for any other value. StatusHandler appends a
 * ChannelStatus only when the status differs from the last one recorded for that channel.
 */
using System;
using System.Data;
using System.Windows.Media;
using Pritatia.Efi.Database;
using System.Collections.Generic;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels {
    public class StatusResource : IDbSingleTableObjectMapping {
        internal const int DefaultResourceCapacity = 100;
        internal const string Query = "select chstat.is_fatal, chstat.description, level.color, chstat.label from tblChannelStatuses as chstat join tblStatusLevels as level on level.id = chstat.status_level_id where chstat.id=@id";

        public StatusResource() { }

        /// <summary>
        /// Used as the fallback for non-zero statuses that have no resource.
        /// </summary>
        public StatusResource(Color c) {
            this.Color = c;
            this.Tooltip = "Unable to get status styling resources";
        }

        [DbFieldName("color")]
        public Color Color { get; set; }

        [DbFieldName("label")]
        public string Label { get; set; }

        [DbFieldName("description")]
        public string Tooltip { get; set; }

        public string Table {
            get { return "tblChannelStatuses"; }
        }
        /// <summary>
        /// A single shared instance, returned for status 0 when no row exists, and used by
        /// CurrentStatus before any status is set.
        /// </summary>
        public static StatusResource Default = new StatusResource() { Color = System.Windows.Media.Colors.Gray, Tooltip = null };
    }

    public class EventChannel : MarkerChannel {
        public EventChannel(MarkerChannelSource parent) : base(parent) { }

        public override string ToString() {
            return "MarkerCh:";
        }
    }
    internal class ChannelStatusCollection {
        private PritatiaDatabase _productDb;
        private Dictionary<uint, StatusResource> _cache;

        /// <summary>
        /// Looking up 0 here puts the default status in the cache before any channel data arrives.
        /// The chart argument is not stored.
        /// </summary>
        internal ChannelStatusCollection(ChartData chart, PritatiaDatabase productDb) {
            _cache = new Dictionary<uint, StatusResource>(StatusResource.DefaultResourceCapacity);
            _productDb = productDb;
            //always lookup default status
            LookupChannelStatusResource(0);
        }

        internal ChannelStatus NewChannelStatus(long timeStamp, uint statusValue) {
            var prefSolid = LookupChannelStatusResource(statusValue);
            return new ChannelStatus(timeStamp, statusValue, prefSolid);
        }

        /// <summary>
        /// A channel's list starts with its first non-zero status, and leading zero statuses are
        /// skipped. After that, only changes are added. Example: statuses 0, 0, 3, 3, 0 at times 1
        /// to 5 give transitions (3, value 3) and (5, value 0).
        /// </summary>
        internal void StatusHandler(Channel<double> channel, long time, object status) {
            if (channel == null) { return; }
            int transCount = channel.StatusTransitions.Count;

            uint statusOfSample = (uint)status;
            //ignore the initial default state.
            if ((transCount == 0) && (statusOfSample != (uint)0)) {
                channel.StatusTransitions.Add(NewChannelStatus(time, statusOfSample));
                return;
            }

            if (transCount > 0) {
                //not new; is it a transition?
                if (channel.StatusTransitions[transCount - 1].Value != statusOfSample) {
                    channel.StatusTransitions.Add(NewChannelStatus(time, statusOfSample));
                }
            }
        }

        /// <summary>
        /// Every outcome, including a failed query, is cached in the finally block. As a result,
        /// each status value queries the database at most once per collection.
        /// </summary>
        private StatusResource LookupChannelStatusResource(uint statusValue) {
            StatusResource statusResource;
            if (_cache.TryGetValue(statusValue, out statusResource)) { return statusResource; }

            try {
                using (IDbCommand cmd = _productDb.Connection.CreateCommand()) {
                    cmd.CommandText = StatusResource.Query;
                    var idParam = cmd.CreateParameter();
                    idParam.ParameterName = "@id";
                    idParam.Value = (long)statusValue;
                    cmd.Parameters.Add(idParam);
                    using (IDataReader sqlResult = cmd.ExecuteReader()) {
                        // Only the first returned row is used.
                        if (sqlResult.Read()) {
                            statusResource = _productDb.ObjectFrom<StatusResource>(sqlResult);
                        }
                    }
                }
            } catch (Exception e) {
                Datalog.Logger.Error("lookup ch stat:" + e.Message);
            } finally {
                if (statusResource == null) {
                    Datalog.Logger.Warning("no res for:" + statusValue.ToString());
                    if (statusValue == 0) {
                        statusResource = StatusResource.Default;
                    } else {
                        statusResource = new StatusResource(System.Windows.Media.Colors.Yellow);
                    }
                }

                _cache.Add(statusValue, statusResource);
            }
            return statusResource;
        }
    }
}
