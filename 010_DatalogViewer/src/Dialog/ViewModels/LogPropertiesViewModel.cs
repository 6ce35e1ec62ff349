/*
 * A dialog showing the selected log's chart data, with an editable note. The note is copied out at
 * construction, so edits stay local until OK. OK writes the note back into the log's data. A
 * failure while writing is logged.
 */
using DatalogViewer.ViewModels;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Logging;
using Prism.Ioc;
using System;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Shows the open log's source and times; OK writes an edited note into the log.
    /// </summary>
    public class LogPropertiesViewModel : PritatiaDialogViewModel<bool>
    {
        private readonly IContainerExtension _container;
        private string _notes;

        public LogPropertiesViewModel(BaseLogViewViewModel selectedLog, IContainerExtension container) : base(DialogTypes.OkCancel, "Log Properties")
        {
            _container = container;
            // Keeps the selected log's chart data that the dialog shows and that OK writes to.
            Primary = selectedLog.Primary;
            // A local copy, so Cancel leaves the log's note unchanged.
            _notes = Primary.Notes;
        }

        public ChartData Primary { get; }

        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        protected override void Ok()
        {
            try
            {
                // This is the only place the edited note reaches the log.
                Primary.Notes = _notes;
                Selected = true;
                Result = true;
            }
            catch (Exception ex)
            {
                // The error is logged under a short prefix together with the exception's message.
                _container.Resolve<IPritatiaLogger>().Error($"svng nts:{ex.Message}");
            }
            base.Ok();
        }
    }
}
