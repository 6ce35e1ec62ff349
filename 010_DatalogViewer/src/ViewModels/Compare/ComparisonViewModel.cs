/*
 * Combines several loaded logs into one comparison. ChartData.Compare builds the data sets from
 * the logs' primary data, and the first data set becomes Primary. A filter assigned here is pushed
 * to each data set, and reading the filter returns the primary's.
 */
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Prism.Ioc;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DatalogViewer.ViewModels.Compare
{
    public class ComparisonViewModel: BaseLogViewViewModel
    {
        public int CompareCount { get; }

        public override IList<IChartView> Filter
        {
            get
            {
                return this.Primary.Filter;
            }
            set
            {
                for(int i = 0; i < this._logs.Length; i++)
                {
                    this.DataSet[i].Filter = value;
                }
            }
        }

        public override ChartData[] DataSet { get; protected set; }

        public override bool Comparing
        {
            get
            {
                return true;
            }
        }

        private BaseLogViewViewModel[] _logs;

        public ComparisonViewModel(BaseLogViewViewModel[] logs, IContainerExtension container) : base(container)
        {
            this._logs = logs;
            this.DataSet = ChartData.Compare(this._logs.Select((l) => l.Primary).ToArray());

            // CompareCount becomes the number of leading non-null data sets among the first five.
            // For example, [a, b, null, ...] gives 2. When none of the first five is null, it
            // stays the array length.
            this.CompareCount = this.DataSet.Length;
            for(int i = 0; i < 5; i++)
            {
                if (this.DataSet[i] == null)
                {
                    this.CompareCount = i;
                    break;
                }
            }

            this.Primary = DataSet[0];
        }

        /// <summary>
        /// Loads the data sets one after another, blocking on each load before starting the next.
        /// No new load starts once cancellation has been requested.
        /// </summary>
        public override async void Load(CancellationToken cancellationToken)
        {
            for (int i = 0; i < _logs.Length && !cancellationToken.IsCancellationRequested; i++)
            {
                Task.Run(() => this.DataSet[i].Load(cancellationToken, null, true)).Wait();
            }
        }
    }
}
