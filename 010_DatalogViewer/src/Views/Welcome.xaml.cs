/*
 * Runs the view model's LoadedCommand on load and hands each drop's event args to DatalogDropped;
 * any other DataContext ignores both.
 */
using DatalogViewer.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DatalogViewer.Views
{
    public partial class Welcome : UserControl
    {
        public Welcome()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as WelcomeViewModel)?.LoadedCommand.Execute(null);
            Drop += (s, e) => (DataContext as WelcomeViewModel)?.DatalogDropped.Execute(e);
        }
    }
}
