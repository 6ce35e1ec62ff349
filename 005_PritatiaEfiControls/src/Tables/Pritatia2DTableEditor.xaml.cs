/*
 * Code-behind for a table editor that shows a loading panel until its inner table control raises
 * LayoutComplete. As a fallback, the panel is hidden four seconds after the table loads if still
 * visible. Read-only state, title and axis-label styles, and loading-panel visibility are
 * dependency properties.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Pritatia.Efi.Controls.Tables.Primitives;
using Pritatia.Efi.Primitives.Extensions;

namespace Pritatia.Efi.Controls.Tables;

/// <summary>
///  2D表格编辑控件。
/// </summary>
public partial class Pritatia2DTableEditor: UserControl
{
    public Pritatia2DTableEditor()
    {
        InitializeComponent();

        _tableValues.Loaded += _tableValues_Loaded;
        _tableValues.LayoutComplete += (s, e) =>
        {
            CloseLoadPane();
        };
    }

    private void CloseLoadPane()
    {
        LoadingPanelVisibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The wait runs on a worker thread, and the hide is marshalled back through the Dispatcher
    /// because a dependency property must be set on the UI thread. Hiding twice is harmless.
    /// </summary>
    private void _tableValues_Loaded(object? sender, RoutedEventArgs e)
    {
        if (LoadingPanelVisibility != Visibility.Collapsed)
        {
            Task.Run(() =>
            {
                Thread.Sleep(4000);
                Dispatcher.Invoke(() =>
                {
                    CloseLoadPane();
                });
            });
        }
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(Pritatia2DTableEditor), new PropertyMetadata(false));

    public Style AxisLabelStyle
    {
        get => (Style)GetValue(AxisLabelStylePropProperty);
        // _spot is hidden only when the style is assigned through this CLR property; bindings,
        // styles and XAML call SetValue directly and skip this.
        set
        {
            SetValue(AxisLabelStylePropProperty, value);
            _spot.Visibility = Visibility.Hidden;
        }
    }

    public static readonly DependencyProperty AxisLabelStylePropProperty
        = DependencyProperty.Register(nameof(AxisLabelStyle), typeof(Style),
            typeof(Pritatia2DTableEditor), new PropertyMetadata(null));

    public Style TitleStyle
    {
        get => (Style)GetValue(TitleStyleProperty);
        set => SetValue(TitleStyleProperty, value);
    }

    public static readonly DependencyProperty TitleStyleProperty
        = DependencyProperty.Register(nameof(TitleStyle), typeof(Style),
            typeof(Pritatia2DTableEditor), new PropertyMetadata(null));

    public Visibility LoadingPanelVisibility
    {
        get => (Visibility)GetValue(LoadingPanelVisibilityProperty);
        set => SetValue(LoadingPanelVisibilityProperty, value);
    }

    public static readonly DependencyProperty LoadingPanelVisibilityProperty
        = DependencyProperty.Register(nameof(LoadingPanelVisibility), typeof(Visibility),
            typeof(Pritatia2DTableEditor), new PropertyMetadata(Visibility.Visible));
}
