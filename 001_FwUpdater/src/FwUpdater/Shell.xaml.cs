using Pritatia.Efi.Apps;
using Pritatia.Efi.Database;
using Pritatia.Efi.Resources;

using NLog;

using Prism.Ioc;

using System.Windows;

using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;

namespace FwUpdater
{
	/// <summary>
	/// Interaction logic for Shell.xaml
	/// </summary>
	public partial class Shell : System.Windows.Window
	{
		public Shell()
		{
			// Loads Shell.xaml into this window; refreshButton is null until this call returns.
			InitializeComponent();
		}

		// No window chrome (WindowStyle=None): the window is closed, minimised and dragged from its own controls.
		private void OnClose(object sender, RoutedEventArgs e) => Close();

		private void OnMinimize(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

		private void OnDrag(object sender, System.Windows.Input.MouseButtonEventArgs e) => DragMove();
	}
}
