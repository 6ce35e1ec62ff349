/*
 * Creates its own ChangeLogViewModel as DataContext and, each time the control loads, shows that
 * model's HTML string in the browser.
 */
using DatalogViewer.ViewModels;
using System.Windows.Controls;

namespace DatalogViewer.Views
{
    public partial class ChangeLog : UserControl
    {
        public ChangeLog()
        {
            InitializeComponent();
            var viewModel = new ChangeLogViewModel();
            DataContext = viewModel;
            Loaded += (s, e) => browser.NavigateToString(viewModel.ChangelogHtmlString);
        }
    }
}
