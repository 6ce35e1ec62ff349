using DatalogViewer.Dialog.ViewModels;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Shell.Dialogs;
using System.Windows;

namespace DatalogViewer.Dialog.Views
{
    public partial class Scatter : Window, IDialogView
    {
        public Scatter()
        {
            InitializeComponent();
            // The chart lists the log's channels for its X, Y and colour choices.
            DataContextChanged += (s, e) =>
                chart.DataContext = (e.NewValue as ScatterViewModel)?.Datalog is ChartData data ? new ScatterPlotViewModel(data) : null;
        }
    }
}
