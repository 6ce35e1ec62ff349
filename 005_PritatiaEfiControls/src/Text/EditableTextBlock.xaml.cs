using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pritatia.Efi.Controls.Text
{
    /// <summary>
    /// Interaction logic for EdittableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl, INotifyPropertyChanged
    {
        private string _oldText;
        private string _workingText;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EditableTextBlock()
        {
            InitializeComponent();
            // The control must be focusable to take keyboard focus. A null FocusVisualStyle hides
            // the focus rectangle.
            Focusable = true;
            FocusVisualStyle = null;

        }

        /// <summary>
        /// Tempoarily holds the string being edited.
        /// </summary>
        public string WorkingText
        {
            get
            {
                return _workingText;
            }
            set
            {
                SetProperty(ref _workingText, value);
            }
        }

        /// <summary>
        /// Text.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set 
            { 
                SetValue(TextProperty, value);
                // Bindings call SetValue directly and skip this setter, so OnTextPropertyChanged
                // also raises FormattedText.
                OnPropertyChanged("FormattedText");
            }
        }

        /// <summary>
        /// DependencyProperty for Text.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
                new PropertyMetadata("", OnTextPropertyChanged));

        /// <summary>
        /// Notify that the formatted text changed along with Text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var textBlock = sender as EditableTextBlock;

            if (textBlock != null)
                textBlock.OnPropertyChanged("FormattedText");
        }

        /// <summary>
        /// Set by the host to prevent editing.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// IsEditable DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));


        /// <summary>
        /// Property for in edit mode.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                // When IsEditable is false this reports false, even if the stored value is true.
                return IsEditable && (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                // Bindings write the dependency property directly and skip this check and the
                // snapshot. When not editable, assigning true or false here does nothing.
                if (IsEditable)
                {
                    if (value == true)
                    {
                        // This snapshot is what Escape restores. WorkingText starts from the same
                        // text.
                        _oldText = Text;
                        WorkingText = Text;
                    }

                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        /// <summary>
        /// IsInEditMode DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Used to format the text for display. Use 0 for the cell content.
        /// </summary>
        public string TextFormat
        {
            get
            {
                return (string)GetValue(TextFormatProperty);
            }
            set
            {
                // Empty input becomes "{0}", which shows Text unchanged. This only applies when
                // code assigns through this setter.
                if (value == "")
                {
                    value = "{0}";
                }

                SetValue(TextFormatProperty, value);
            }
        }

        /// <summary>
        /// DependencyProperty for TextFormat.
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));

        #region INotifyPropertyChange
        /// <summary>
        /// PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Return a string with TextFormat applied.
        /// </summary>
        public string FormattedText
        {
            // "{0} rpm" with Text "900" gives "900 rpm". Text is a string, so numeric specifiers
            // such as {0:F1} have no effect.
            get { return string.Format(TextFormat, this.Text); }
        }

        #region Event Handlers
        /// <summary>
        /// Focus textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Selecting all the text lets the first keystroke replace the whole value.
            tb.Focus();
            tb.SelectAll();
        }

        /// <summary>
        /// Exit edit mode - do not commit edits.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus leaves edit mode without assigning Text, so the working edits are
            // discarded.
            IsInEditMode = false;
        }

        /// <summary>
        /// React to Enter/Return, Tab or Escape keys.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // Enter and Tab commit WorkingText. Marking the key handled stops other handlers,
                // so Tab does not move focus.
                IsInEditMode = false;
                Text = WorkingText;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditMode = false;
                // Escape restores the snapshot taken when edit mode began.
                Text = _oldText;
                e.Handled = true;
            }
        }

        /// <summary>
        /// React to a double-click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_Rename(object sender, RoutedEventArgs e)
        {
            // This has no effect while IsEditable is false, because the IsInEditMode setter
            // ignores it.
            IsInEditMode = true;
        }
        #endregion

        #region INotifyPropertyChanged helpers
        /// <summary>
        /// Set value only if different.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="storage">The data.</param>
        /// <param name="value">The new data.</param>
        /// <param name="propName">The name of the property that is being updated.</param>
        /// <param name="beforeNotify">A pre-action before setting the value.</param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propName = "", Action beforeNotify = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            // beforeNotify sees the stored new value and runs before OnPropertyChanged.
            if (beforeNotify != null)
                beforeNotify();

            OnPropertyChanged(propName);

            return true;
        }

        /// <summary>
        /// Raise the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
