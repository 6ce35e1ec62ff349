/*
 * A selection dialog listing the open logs with checkboxes. Each Choice calls back into the dialog
 * whenever its check state changes, so OK is re-evaluated. OK stays disabled until at least two
 * logs are checked, and then returns the checked logs as Selected.
 */
using DatalogViewer.ViewModels;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Picks the open logs to compare; OK needs at least two.
    /// </summary>
    public class ComparisonSelectionViewModel : PritatiaDialogViewModel<BaseLogViewViewModel[]>
    {
        /// <summary>
        /// Wraps one log with its check state and a callback run on each real change.
        /// </summary>
        public class Choice : BindableBase
        {
            private readonly Action _changed;
            private bool _isChecked;

            public Choice(BaseLogViewViewModel log, Action changed)
            {
                Log = log;
                _changed = changed;
            }

            public BaseLogViewViewModel Log { get; }

            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    // The callback runs only when the value actually changes.
                    if (SetProperty(ref _isChecked, value)) _changed();
                }
            }

            public override string ToString() => Log.ToString();
        }

        public ComparisonSelectionViewModel(ObservableCollection<BaseLogViewViewModel> openLogs) : base(DialogTypes.Selection, "Compare Logs")
        {
            // The open logs are copied into a list once, so logs opened later do not appear in
            // this dialog.
            Logs = new List<Choice>(openLogs.Select(l => new Choice(l, () => OkCommand.RaiseCanExecuteChanged())));
        }

        public List<Choice> Logs { get; }

        /// <summary>
        /// With three logs and one checked, OK stays disabled. A second check enables it.
        /// </summary>
        protected override bool CanOk() => Logs.Count(c => c.IsChecked) >= 2;

        protected override void Ok()
        {
            // Re-checks the rule, since Ok can be reached without the command's CanExecute.
            if (!CanOk()) return;
            // The checked logs are returned in list order.
            Selected = Logs.Where(c => c.IsChecked).Select(c => c.Log).ToArray();
            Result = true;
            base.Ok();
        }
    }
}
