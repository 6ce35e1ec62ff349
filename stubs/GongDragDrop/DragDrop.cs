// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), written from the calls in 010 (view models
// implementing IDropTarget; ViewCollection.xaml setting DragDrop.IsDragSource/IsDropTarget/DropHandler on
// ItemsControls). Dragging an item of a drag-source ItemsControl starts a WPF drag; over a drop-target
// ItemsControl the drop handler (or the default one) decides the effect and, on drop, does the work.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        object Data { get; }
        DragInfo DragInfo { get; }
        IEnumerable TargetCollection { get; }
        object TargetItem { get; }

        /// <summary>Index in TargetCollection where the data would go.</summary>
        int InsertIndex { get; }

        /// <summary>A DropTargetAdorner type shown over the target while the effect allows a drop; null shows none.</summary>
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
        string EffectText { get; set; }
    }

    public class DragInfo
    {
        public DragInfo(ItemsControl visualSource, object sourceItem, int sourceIndex, Point startPosition)
        {
            this.VisualSource = visualSource;
            this.SourceItem = sourceItem;
            this.SourceIndex = sourceIndex;
            this.SourceCollection = visualSource.ItemsSource ?? visualSource.Items;
            this.StartPosition = startPosition;
        }

        public ItemsControl VisualSource { get; }
        public object SourceItem { get; }
        public int SourceIndex { get; }
        public IEnumerable SourceCollection { get; }
        internal Point StartPosition { get; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(object data, DragInfo dragInfo, IEnumerable targetCollection, object targetItem, int insertIndex)
        {
            this.Data = data;
            this.DragInfo = dragInfo;
            this.TargetCollection = targetCollection;
            this.TargetItem = targetItem;
            this.InsertIndex = insertIndex;
        }

        public object Data { get; }
        public DragInfo DragInfo { get; }
        public IEnumerable TargetCollection { get; }
        public object TargetItem { get; }
        public int InsertIndex { get; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
        public string EffectText { get; set; }
    }

    /// <summary>Moves the dragged item into the target list, when the list is editable and of a fitting item type.</summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (CanAccept(dropInfo))
            {
                // The effect here is always Move. The library's default handler offers Copy when
                // the copy key (Control) is held and the items can be cloned, and then inserts
                // copies.
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAccept(dropInfo))
            {
                return;
            }

            var target = (IList)dropInfo.TargetCollection;
            int index = Math.Min(dropInfo.InsertIndex, target.Count);
            if (dropInfo.DragInfo?.SourceCollection is IList source && !source.IsReadOnly && !source.IsFixedSize)
            {
                int old = source.IndexOf(dropInfo.Data);
                if (old >= 0)
                {
                    if (source == target && old < index)
                    {
                        index--;
                    }

                    source.RemoveAt(old);
                }
            }

            target.Insert(index, dropInfo.Data);
        }

        private static bool CanAccept(IDropInfo dropInfo)
        {
            if (dropInfo.Data == null || !(dropInfo.TargetCollection is IList list) || list.IsReadOnly || list.IsFixedSize)
            {
                return false;
            }

            Type itemType = list.GetType().GetInterfaces()
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0];
            return itemType == null || itemType.IsInstanceOfType(dropInfo.Data);
        }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            this.IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }
    }

    /// <summary>A line across the target list where the item would be inserted.</summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!(this.AdornedElement is ItemsControl itemsControl) || this.DropInfo == null)
            {
                return;
            }

            int count = itemsControl.Items.Count;
            double y = 0;
            if (count > 0)
            {
                bool atEnd = this.DropInfo.InsertIndex >= count;
                if (itemsControl.ItemContainerGenerator.ContainerFromIndex(atEnd ? count - 1 : this.DropInfo.InsertIndex) is FrameworkElement container)
                {
                    y = container.TranslatePoint(new Point(0, atEnd ? container.ActualHeight : 0), itemsControl).Y;
                }
            }

            // Draws a plain line, whereas the library's insertion adorner also draws small
            // triangles at both ends.
            drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, y), new Point(itemsControl.ActualWidth, y));
        }
    }

    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static DragInfo pending, dragging;
        private static RoutedEventArgs pendingArgs;
        private static DropTargetAdorner adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandler();

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ItemsControls take part in this stub, whereas the library also accepts other UI
            // elements as drag sources and drop targets.
            if (d is ItemsControl itemsControl)
            {
                itemsControl.RemoveHandler(UIElement.MouseLeftButtonDownEvent, (MouseButtonEventHandler)OnSourceMouseDown);
                itemsControl.PreviewMouseMove -= OnSourceMouseMove;
                itemsControl.PreviewMouseLeftButtonUp -= OnSourceMouseUp;
                if ((bool)e.NewValue)
                {
                    // Seen even when an item marked the press handled; the innermost source sees it first.
                    itemsControl.AddHandler(UIElement.MouseLeftButtonDownEvent, (MouseButtonEventHandler)OnSourceMouseDown, true);
                    itemsControl.PreviewMouseMove += OnSourceMouseMove;
                    itemsControl.PreviewMouseLeftButtonUp += OnSourceMouseUp;
                }
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ItemsControl itemsControl)
            {
                itemsControl.DragEnter -= OnTargetDragOver;
                itemsControl.DragOver -= OnTargetDragOver;
                itemsControl.DragLeave -= OnTargetDragLeave;
                itemsControl.Drop -= OnTargetDrop;
                itemsControl.AllowDrop = (bool)e.NewValue;
                if ((bool)e.NewValue)
                {
                    itemsControl.DragEnter += OnTargetDragOver;
                    itemsControl.DragOver += OnTargetDragOver;
                    itemsControl.DragLeave += OnTargetDragLeave;
                    itemsControl.Drop += OnTargetDrop;
                }
            }
        }

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ReferenceEquals(e, pendingArgs))
            {
                return;
            }

            var itemsControl = (ItemsControl)sender;
            Point position = e.GetPosition(itemsControl);
            FrameworkElement container = ContainerAt(itemsControl, position);
            pendingArgs = e;
            pending = container == null ? null : new DragInfo(itemsControl,
                itemsControl.ItemContainerGenerator.ItemFromContainer(container),
                itemsControl.ItemContainerGenerator.IndexFromContainer(container), position);
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo info = pending;
            if (info == null || info.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(info.VisualSource) - info.StartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pending = null;
            dragging = info;
            try
            {
                // Only the single item under the press is dragged. The library drags every
                // selected item, as one collection, when several are selected.
                System.Windows.DragDrop.DoDragDrop(info.VisualSource, new DataObject(DataFormat, info.SourceItem),
                    DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                dragging = null;
                RemoveAdorner();
            }
        }

        private static void OnSourceMouseUp(object sender, MouseButtonEventArgs e) => pending = null;

        private static void OnTargetDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = Decide(sender, e, out _);
            if (dropInfo == null || dropInfo.DropTargetAdorner == null || dropInfo.Effects == DragDropEffects.None)
            {
                RemoveAdorner();
                return;
            }

            var itemsControl = (ItemsControl)sender;
            if (adorner == null || adorner.GetType() != dropInfo.DropTargetAdorner || adorner.AdornedElement != itemsControl)
            {
                RemoveAdorner();
                adorner = (DropTargetAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, itemsControl);
                AdornerLayer.GetAdornerLayer(itemsControl)?.Add(adorner);
            }

            adorner.DropInfo = dropInfo;
            adorner.InvalidateVisual();
        }

        private static void OnTargetDragLeave(object sender, DragEventArgs e) => RemoveAdorner();

        /// <summary>The handler is asked again (DragOver) first, so a drop it would refuse goes on to an outer target.</summary>
        private static void OnTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            DropInfo dropInfo = Decide(sender, e, out IDropTarget handler);
            if (dropInfo != null && dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
            }
        }

        /// <summary>Lets the target's handler decide on the drop; a drop it accepts is handled here, a refused one
        /// bubbles on to an outer target.</summary>
        private static DropInfo Decide(object sender, DragEventArgs e, out IDropTarget handler)
        {
            var itemsControl = (ItemsControl)sender;
            handler = GetDropHandler(itemsControl) ?? DefaultDropHandler;
            DropInfo dropInfo = CreateDropInfo(itemsControl, e);
            if (dropInfo != null)
            {
                handler.DragOver(dropInfo);
                e.Effects = dropInfo.Effects;
                e.Handled = dropInfo.Effects != DragDropEffects.None;
            }

            return dropInfo;
        }

        /// <summary>Null for drags that did not start from a drag source (e.g. files), which are left to others.</summary>
        private static DropInfo CreateDropInfo(ItemsControl itemsControl, DragEventArgs e)
        {
            // Drags from outside, such as files, give no drop info here and never reach the
            // handler. The library passes them to the handler with the raw data object and a null
            // DragInfo.
            if (dragging == null || !e.Data.GetDataPresent(DataFormat))
            {
                return null;
            }

            Point position = e.GetPosition(itemsControl);
            FrameworkElement container = ContainerAt(itemsControl, position);
            object targetItem = null;
            int insertIndex = itemsControl.Items.Count;
            if (container != null)
            {
                targetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                insertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                // The insert index is judged by vertical position only, while the library uses the
                // horizontal midpoint for horizontally laid-out items.
                if (position.Y > container.TranslatePoint(new Point(0, container.ActualHeight / 2), itemsControl).Y)
                {
                    insertIndex++;
                }
            }

            return new DropInfo(e.Data.GetData(DataFormat), dragging, itemsControl.ItemsSource ?? itemsControl.Items, targetItem, insertIndex);
        }

        private static FrameworkElement ContainerAt(ItemsControl itemsControl, Point position)
        {
            var hit = itemsControl.InputHitTest(position) as DependencyObject;
            while (hit != null && !(hit is Visual))
            {
                hit = LogicalTreeHelper.GetParent(hit);
            }

            return hit == null ? null : ItemsControl.ContainerFromElement(itemsControl, hit) as FrameworkElement;
        }

        private static void RemoveAdorner()
        {
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
                adorner = null;
            }
        }
    }
}
