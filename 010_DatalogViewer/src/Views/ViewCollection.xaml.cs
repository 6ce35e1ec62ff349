/*
 * Forwards selection changes of the hiddenViews list, with their event args, to the view model's
 * AddViewComboSelectionChanged command.
 */
using DatalogViewer.ViewModels;
using System.Windows.Controls;

namespace DatalogViewer.Views
{
    public partial class ViewCollection : UserControl
    {
        public ViewCollection()
        {
            InitializeComponent();
            hiddenViews.SelectionChanged += (s, e) => (DataContext as ViewCollectionViewModel)?.AddViewComboSelectionChanged.Execute(e);
        }
    }
}
