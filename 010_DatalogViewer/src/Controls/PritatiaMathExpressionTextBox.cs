using Pritatia.Efi.Datalog.Charts.Channels;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace DatalogViewer.Controls
{
    /// <summary>
    /// Text box editing a math channel's display expression. Channels appear as "[label]" tokens,
    /// each matched in order by a placeholder of the ScalarMathChannel in DataContext.
    /// </summary>
    public class PritatiaMathExpressionTextBox : TextBox
    {
        private string _previousText;
        private int _previousCaret;

        private ScalarMathChannel Channel => DataContext as ScalarMathChannel;

        private int TokensBefore(int position) => Text.Take(position).Count(c => c == '[');

        public void InsertPlaceholder(string label, MathExpressionPlaceholder placeholder)
        {
            int caret = CaretIndex;
            Channel?.InsertPlaceholder(placeholder, TokensBefore(caret));
            Text = Text.Insert(caret, "[" + label + "]");
            CaretIndex = caret + label.Length + 2;
        }

        /// <summary>
        /// Remembers the text so Escape can go back to it.
        /// </summary>
        public void SetPreviousState()
        {
            _previousText = Text;
            _previousCaret = CaretIndex;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _previousText != null)
            {
                Text = _previousText;
                CaretIndex = _previousCaret;
                e.Handled = true;
                return;
            }
            // Deleting into a channel token removes the whole token and its placeholder.
            if ((e.Key == Key.Back || e.Key == Key.Delete) && SelectionLength == 0)
            {
                int at = e.Key == Key.Back ? CaretIndex - 1 : CaretIndex;
                if (at >= 0 && at < Text.Length)
                {
                    int start = Text.LastIndexOf('[', at);
                    int end = start < 0 ? -1 : Text.IndexOf(']', start);
                    if (start >= 0 && end >= at)
                    {
                        Channel?.RemovePlaceholder(TokensBefore(start));
                        Text = Text.Remove(start, end - start + 1);
                        CaretIndex = start;
                        e.Handled = true;
                        return;
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
