/*
 * Lets the user edit the math channels of the primary log. Its channels are split into editable
 * math channels and plain channels that can be inserted into expressions. Keyboard focus decides
 * which expression text box receives input, and calculator buttons and channel clicks edit that
 * box through synthesized key presses, text composition or placeholders. Ok recomputes each math
 * channel's series from the math source's time series and stores it in the user database by label.
 */
using DatalogViewer.Controls;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.User;
using System.Linq;
using DatalogViewer.ViewModels;

namespace DatalogViewer.Dialog.ViewModels
{
    public class MathChannelEditorViewModel : PritatiaDialogViewModel<bool>
    {
        private MathChannelSource _mathChannelSource;
        /// <summary>
        /// The most recently focused expression box; it stays set after focus moves, so buttons and
        /// channel clicks keep targeting it.
        /// </summary>
        private PritatiaMathExpressionTextBox _lastSelectedTextBox;

        #region Properties

        public ObservableCollection<object> Channels { get; private set; }

        public ObservableCollection<ScalarMathChannel> MathChannels { get; private set; }

        #endregion

        public MathChannelEditorViewModel(BaseLogViewViewModel logVm)
        {
            Channels = new ObservableCollection<object>();
            MathChannels = new ObservableCollection<ScalarMathChannel>();

            foreach (var channel in logVm.Primary.Channels)
            {
                if (channel is ScalarMathChannel mc)
                {
                    // Display expressions are generated before the channel is shown for editing;
                    // Ok later generates the internal expression before saving.
                    mc.GenerateDisplayExpression();
                    MathChannels.Add(mc);
                }
                else
                {
                    Channels.Add(channel);
                }
            }

            foreach (var source in logVm.Primary.Sources)
            {
                // If several math sources exist, the last one found is used.
                if (source is MathChannelSource m)
                    _mathChannelSource = m;
            }


            TextBoxFocusCommand = new DelegateCommand<KeyboardFocusChangedEventArgs>(DoTextBoxFocus);
            // Calculator buttons stay disabled until an expression box has received focus.
            CalcButtonCommand = new DelegateCommand<string>(ButtonPressed, c => _lastSelectedTextBox != null);
            SelectChannelCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectChannel);
        }

        #region TextBox

        public ICommand SelectChannelCommand { get; }

        private void DoSelectChannel(MouseButtonEventArgs e)
        {
            if (!(e.Source is Label l)) return;

            // Only labels bound to float channels count; any other click is ignored.
            if (!(l.DataContext is Channel<float> seriesViewModel)) return;

            Console.WriteLine($"Double clicked series: {seriesViewModel.Label}, Channel Id: {seriesViewModel.Id}");

            // Insertion happens only when the target box edits a math channel; the placeholder
            // carries the channel id and shows the channel's label.
            if (_lastSelectedTextBox?.DataContext is ScalarMathChannel)
            {
                var chan = new ChannelIdentifier(seriesViewModel.Source.Id, seriesViewModel.Id);
                var placeholder = new MathExpressionPlaceholder(MathExpressionPlaceholderType.Channel, (long)seriesViewModel.Id);
                _lastSelectedTextBox.InsertPlaceholder(seriesViewModel.Label, placeholder);
            }
        }

        public ICommand TextBoxFocusCommand { get; }

        private void DoTextBoxFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!(e.Source is PritatiaMathExpressionTextBox t)) return;

            _lastSelectedTextBox = t;
            ((DelegateCommand<string>)CalcButtonCommand).RaiseCanExecuteChanged();
        }

        #endregion

        #region Calc Buttons

        public ICommand CalcButtonCommand { get; }

        private void ButtonPressed(string content)
        {
            if (_lastSelectedTextBox == null) return;

            // Focus goes back to the box first so the synthesized input is routed to it rather
            // than to the button that was clicked.
            _lastSelectedTextBox.Focus();
            _lastSelectedTextBox.SetPreviousState();
            // The content "b" means Backspace and is sent as a PreviewKeyDown through the input
            // manager, so the box handles it like a real key press; any other content is typed as
            // a text composition.
            if (content == "b")
            {
                var e = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_lastSelectedTextBox), 0, Key.Back)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent
                };
                InputManager.Current.ProcessInput(e);
            }
            else
            {
                System.Windows.Input.TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, _lastSelectedTextBox, content));
            }
        }

        #endregion

        protected override void Ok()
        {
            var userDb = DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>();
            var stored = userDb.DeserializeAll<MathChannel>();
            foreach (var m in MathChannels)
            {
                m.GenerateInternalExpression();
                // Each series is recomputed from the time series of the math source's own log,
                // keyed by the source id.
                m.CalculateSeries(_mathChannelSource.Log.SourceTimeSeries[_mathChannelSource.Id]);

                // Only the label and the internal expression string are persisted.
                var c = new MathChannel();
                c.Label = m.Label;
                c.Expression = m.InternalExpressionString;
                // The stored row of the same name is updated; a new name gets a new row.
                c.Id = stored.FirstOrDefault(r => r.Label == c.Label)?.Id ?? Pritatia.Efi.PritatiaUUID.New();
                userDb.Serialize(c);
            }

            base.Ok();
        }
    }
}
