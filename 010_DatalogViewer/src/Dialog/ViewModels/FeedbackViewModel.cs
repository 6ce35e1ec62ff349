/*
 * A feedback dialog that builds a bug-report snapshot from the user's text. OK is enabled only for
 * non-blank text. On OK, the reporter is resolved from the container, given the text, and asked to
 * generate the snapshot, reporting progress into Progress. Its returned path becomes Selected. A
 * failure is logged and shown in Status, and the dialog stays open.
 */
using Pritatia.Efi.Bug;
using Pritatia.Efi.Logging;
using Prism.Ioc;
using System;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Takes the user's feedback and turns it into a bug-report snapshot; Selected is the
    /// snapshot's path.
    /// </summary>
    public class FeedbackViewModel : PritatiaDialogViewModel<string>
    {
        private readonly IContainerExtension _container;
        private string _feedback;
        private int _progress;
        private string _status;

        public FeedbackViewModel(IContainerExtension container) : base(DialogTypes.OkCancel, "Feedback")
        {
            _container = container;
        }

        public string Feedback
        {
            get => _feedback;
            set
            {
                // Each real change of the text re-evaluates whether OK is enabled.
                if (SetProperty(ref _feedback, value))
                {
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Text that is empty or only whitespace keeps OK disabled.
        /// </summary>
        protected override bool CanOk() => !string.IsNullOrWhiteSpace(_feedback);

        protected override void Ok()
        {
            try
            {
                var reporter = _container.Resolve<IBugReporter>();
                reporter.Feedback = _feedback;
                // The reporter's progress callback feeds the bound Progress value while the
                // snapshot is generated.
                Selected = reporter.Generate(p => Progress = p);
                Result = true;
            }
            catch (Exception ex)
            {
                _container.Resolve<IPritatiaLogger>().Error($"fdbck:{ex.Message}");
                Status = $"Failed to save feedback: {ex.Message}";
                // Returns before base.Ok, so the dialog stays open showing the error.
                return;
            }
            base.Ok();
        }
    }
}
