/*
 * Main window that runs the shell view model's ShellLoadedCommand, with a null argument, when it
 * loads.
 */
using DatalogViewer.ViewModels;
using System.Windows;

namespace DatalogViewer.Views
{
    public partial class ApplicationShell : Window
    {
        public ApplicationShell()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as ApplicationShellViewModel)?.ShellLoadedCommand.Execute(null);
        }
    }
}
