// Stand-in for Prism's regions (Prism.Regions): the attached property RegionManager.RegionName names a control
// as a region; views added to the region fill the control (ItemsControl/TabControl items, Panel children,
// or a ContentControl's content for the active view). Written from the calls in 010 and the brief's XAML use.
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }
        /// <summary>The views in order (SortComparison when set, else the order added).</summary>
        IEnumerable<object> Views { get; }
        Comparison<object> SortComparison { get; set; }
        void Add(object view);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public class Region : IRegion
    {
        readonly List<object> _views = new List<object>();
        readonly DependencyObject _target;
        Comparison<object> _sortComparison;

        public Region(string name, DependencyObject target)
        {
            Name = name;
            _target = target;
        }

        public string Name { get; }
        public IEnumerable<object> Views => _views.ToArray();

        public Comparison<object> SortComparison
        {
            get => _sortComparison;
            set
            {
                _sortComparison = value;
                var views = _views.ToArray();
                foreach (var v in views)
                    Remove(v);
                foreach (var v in views)
                    Add(v);
            }
        }

        /// <summary>
        /// This stub lets the same view be added twice, whereas Prism's Region.Add throws
        /// InvalidOperationException for a view the region already holds.
        /// </summary>
        public void Add(object view)
        {
            int index = _views.Count;
            if (_sortComparison != null)
                while (index > 0 && _sortComparison(_views[index - 1], view) > 0)
                    index--;
            _views.Insert(index, view);
            switch (_target)
            {
                case ItemsControl items:
                    items.Items.Insert(index, view);
                    break;
                // This stub lets panels host views, whereas Prism's default region adapters cover
                // only Selector, ItemsControl and ContentControl.
                case Panel panel:
                    panel.Children.Insert(index, (UIElement)view);
                    break;
                case ContentControl content when content.Content == null:
                    content.Content = view;
                    break;
            }
        }

        public void Remove(object view)
        {
            // An unknown view is ignored in this stub, whereas Prism's Region.Remove throws
            // ArgumentException for a view the region does not contain.
            if (!_views.Remove(view))
                return;
            switch (_target)
            {
                case ItemsControl items:
                    items.Items.Remove(view);
                    break;
                case Panel panel:
                    panel.Children.Remove((UIElement)view);
                    break;
                case ContentControl content when content.Content == view:
                    content.Content = null;
                    break;
            }
        }

        public void Activate(object view)
        {
            switch (_target)
            {
                case Selector selector:
                    selector.SelectedItem = view;
                    break;
                case ContentControl content:
                    content.Content = view;
                    break;
            }
        }

        public void Deactivate(object view)
        {
            switch (_target)
            {
                case Selector selector when selector.SelectedItem == view:
                    selector.SelectedItem = null;
                    break;
                case ContentControl content when content.Content == view:
                    content.Content = null;
                    break;
            }
        }
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        // Regions named in XAML belong to the application: every RegionManager sees them.
        static readonly ConcurrentDictionary<string, IRegion> _regions = new ConcurrentDictionary<string, IRegion>();

        public IRegionCollection Regions => this;
        public IRegion this[string regionName] => _regions.TryGetValue(regionName, out var region) ? region
            : throw new KeyNotFoundException($"No region named '{regionName}'");

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject target) => (string)target.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject target, string value) => target.SetValue(RegionNameProperty, value);

        static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is string name)
                _regions[name] = new Region(name, target);
        }
    }
}
