using Pritatia.Efi.Apps;
using Pritatia.Efi.Resources;

using Prism.Ioc;
using Prism.Modularity;
using System.Windows;

namespace FwUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : FwUpdaterApplication
    {
    }

}
