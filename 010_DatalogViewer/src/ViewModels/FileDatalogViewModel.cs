/*
 * Wraps one datalog location as a view model. The constructor builds a single ChartData at index 0
 * and exposes it as both Primary and the only DataSet entry. It never reports comparing, and it is
 * named after the primary's source description.
 */
using System;
using System.IO;
using System.Windows;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Datalog.Charts;
using Prism.Ioc;
using DatalogViewer.Models;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using System.Linq.Expressions;
using Pritatia.Efi.Logging;
using Prism.Commands;
using Pritatia.Efi.Charts.Views;
using DatalogViewer.Dialog.ViewModels;
using Pritatia.Efi.Shell.Dialogs;

namespace DatalogViewer.ViewModels
{
    public class FileDatalogViewModel : BaseLogViewViewModel
    {
        public FileDatalogViewModel(Uri datalogLocation, IContainerExtension container)
            : base(container)
        {
            var prefsService = container.Resolve<IPreferenceService>();
            // LastCollection is read here during construction, before CheckCollection in
            // LogViewingManagementService can assign a default collection to it.
            var chartColService = prefsService.GetCollectionService(LastCollection);
            Primary = new ChartData(datalogLocation, 0, chartColService);
            DataSet = new[] { Primary };
        }

        public override ChartData[] DataSet { get; protected set; }
        public override bool Comparing { get { return false; } }

        public override string ToString()
        {
            if (Primary == null)
                return "A File Datalog";
            return Primary.SourceDescription;   
        }
    }
}
