/*
 * A docking pane that binds its header and serialization id to the Header and ViewKey properties
 * of its data context when initialized, and by default moves its content into a zoomable scroll
 * area. When the data context is a BaseViewModel, a slider and a scale transform both bind to its
 * ActiveScale, so moving the slider rescales the content through the view model. It also stores
 * default split pane and tab group names as dependency properties.
 */
using Pritatia.Efi.Primitives.ViewModels;
using Infragistics.Windows.DockManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Pritatia.Efi.Controls.ContentPanes
{
    public class PESContentPane : ContentPane
    {
        public string DefaultSplitPane
        {
            get { return (string)GetValue(DefaultSplitPaneProperty); }
            set { SetValue(DefaultSplitPaneProperty, value); }
        }
        public string DefaultTabGroup
        {
            get { return (string)GetValue(DefaultTabGroupProperty); }
            set { SetValue(DefaultTabGroupProperty, value); }
        }
        public bool WrapInScroller
        {
            get { return (bool)GetValue(WrapInScrollerProperty); }
            set { SetValue(WrapInScrollerProperty, value); }
        }


        public static readonly DependencyProperty DefaultSplitPaneProperty =
            DependencyProperty.Register("DefaultSplitPane", typeof(string), typeof(PESContentPane), new PropertyMetadata(""));

        public static readonly DependencyProperty DefaultTabGroupProperty =
            DependencyProperty.Register("DefaultTabGroup", typeof(string), typeof(PESContentPane), new PropertyMetadata(""));

        public static readonly DependencyProperty WrapInScrollerProperty =
            DependencyProperty.Register("WrapInScroller", typeof(bool), typeof(PESContentPane), new PropertyMetadata(true));

        public PESContentPane()
        {
            // The style is looked up by the key typeof(PESContentPane), so a theme style with that
            // key applies to this pane.
            SetResourceReference(FrameworkElement.StyleProperty, typeof(PESContentPane));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // These string-path bindings resolve against DataContext, so the view model supplies
            // the header and the id used when saving the layout.
            SetBinding(HeaderedContentControl.HeaderProperty, "Header");
            SetBinding(SerializationIdProperty, "ViewKey");
            // WrapInScroller is read only here, so it must be set before initialization, for
            // example in XAML; it defaults to true.
            if (WrapInScroller)
            {
                WrapContentInScroller();
            }
        }

        public void WrapContentInScroller()
        {
            // Content that is already a ScrollViewer is left as it is.
            if (Content is ScrollViewer)
            {
                return;
            }
            StatusBar sb = new StatusBar() { Background = Brushes.Gray, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 18, 20), Height = 25 };
            StatusBarItem sbi = new StatusBarItem() { Background = Brushes.WhiteSmoke, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            DockPanel dp = new DockPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
            TextBlock tb = new TextBlock() { FontWeight = FontWeights.Bold, Text = "Zoom Content" };
            DockPanel.SetDock(tb, Dock.Left);
            dp.Children.Add(tb);
            // The zoom range runs from half size to three times size.
            Slider slider = new Slider { Margin = new Thickness(10, 0, 0, 0), Minimum = .5, Maximum = 3, Background = Brushes.Gray };
            ScrollViewer sv = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            ScaleTransform s = new ScaleTransform();
            object content = Content;
            // The old content is detached first because an element can have only one logical
            // parent, and re-hosting it while it is still attached would throw.
            Content = null;
            if (DataContext is BaseViewModel bvm)
            {
                
                // The slider writes ActiveScale (TwoWay), and the transform only reads it, so a
                // slider value of 2 doubles both axes.
                slider.SetBinding(Slider.ValueProperty, new System.Windows.Data.Binding { Source = bvm, Path = new PropertyPath(nameof(BaseViewModel.ActiveScale)), Mode = System.Windows.Data.BindingMode.TwoWay });
                BindingOperations.SetBinding(s, ScaleTransform.ScaleXProperty, new System.Windows.Data.Binding { Source = bvm, Path = new PropertyPath(nameof(BaseViewModel.ActiveScale)) });
                BindingOperations.SetBinding(s, ScaleTransform.ScaleYProperty, new System.Windows.Data.Binding { Source = bvm, Path = new PropertyPath(nameof(BaseViewModel.ActiveScale)) });
                // A LayoutTransform makes layout measure the scaled size, so the scroll bars
                // follow the zoom, and top-left alignment makes the content grow from that corner.
                sv.Content = new ContentControl { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, LayoutTransform = s, Content = content };
            }
            else
            {
                // Without a BaseViewModel the slider is shown but bound to nothing.
                sv.Content = content;
            }
            dp.Children.Add(slider);
            sbi.Content = dp;
            sb.Items.Add(sbi);
            Grid g = new Grid();
            g.Children.Add(sv);
            // Both children share the single grid cell, and the status bar, added last, is drawn
            // over the bottom of the scroll area.
            g.Children.Add(sb);
            Content = g;
        }
        protected void GenerateUniqueName()
        {
            string guid = Guid.NewGuid().ToString();
            // Hyphens are not allowed in a Name, and the leading underscore keeps a GUID that
            // starts with a digit valid.
            guid = guid.Replace('-', '_');
            Name = '_' + guid;
        }
    }
}
