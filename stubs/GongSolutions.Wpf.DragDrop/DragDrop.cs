// Stand-in for GongSolutions.Wpf.DragDrop's DragDrop attached properties (the package is not served
// here). An ItemsControl marked IsDragSource starts a WPF drag of the pressed item (with the selected
// items when it is one of them); one marked IsDropTarget asks its DropHandler through DragOver and
// Drop, with the item under the mouse and whether the drop falls before or after it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));
        /// <summary>
        /// This stub registers the property but never reads it, so no drag adorner is ever shown,
        /// unlike the library, which draws one while dragging when the property is set.
        /// </summary>
        public static readonly DependencyProperty UseDefaultDragAdornerProperty = DependencyProperty.RegisterAttached("UseDefaultDragAdorner", typeof(bool), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }
        public static bool GetUseDefaultDragAdorner(UIElement target) { return (bool)target.GetValue(UseDefaultDragAdornerProperty); }
        public static void SetUseDefaultDragAdorner(UIElement target, bool value) { target.SetValue(UseDefaultDragAdornerProperty, value); }

        private static Point _dragStart;
        private static DragInfo _dragInfo;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            var itemsControl = sender as ItemsControl;
            var container = itemsControl == null ? null : ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject);
            if (container == null || e.OriginalSource is ScrollBar)
                return;
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            var selected = (itemsControl as MultiSelector)?.SelectedItems ?? (itemsControl as ListBox)?.SelectedItems;
            IEnumerable items = selected != null && selected.Contains(item) ? selected.Cast<object>().ToList() : new List<object> { item };
            _dragInfo = new DragInfo { SourceItem = item, SourceItems = items, SourceIndex = itemsControl.Items.IndexOf(item) };
            _dragStart = e.GetPosition(null);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragInfo == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var delta = e.GetPosition(null) - _dragStart;
            if (System.Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var info = _dragInfo;
            _dragInfo = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(DragInfo), info), DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static DropInfo GetDropInfo(object sender, DragEventArgs e)
        {
            var dragInfo = e.Data.GetData(typeof(DragInfo)) as DragInfo;
            // With no DropHandler attached this stub ignores the drag and the drop, unlike the
            // library, which falls back to its default handler that moves or copies the items
            // itself.
            var handler = GetDropHandler((UIElement)sender);
            if (dragInfo == null || handler == null)
                return null;
            var info = new DropInfo { DragInfo = dragInfo, InsertPosition = RelativeInsertPosition.AfterTargetItem };
            var itemsControl = sender as ItemsControl;
            if (itemsControl == null)
                return info;
            info.InsertIndex = itemsControl.Items.Count;
            var container = ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) as FrameworkElement;
            if (container != null)
            {
                info.TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                // This stub reads only the vertical position and height, so items laid out side by
                // side still split into before and after by Y, unlike the library, which uses X
                // and the width for horizontal panels.
                var y = e.GetPosition(container).Y;
                var height = container.ActualHeight;
                info.InsertIndex = itemsControl.Items.IndexOf(info.TargetItem);
                info.InsertPosition = y < height / 2 ? RelativeInsertPosition.BeforeTargetItem : RelativeInsertPosition.AfterTargetItem;
                if (info.InsertPosition == RelativeInsertPosition.AfterTargetItem)
                    info.InsertIndex++;
                if (y > height / 4 && y < height * 3 / 4)
                    info.InsertPosition |= RelativeInsertPosition.TargetItemCenter;
            }
            return info;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var info = GetDropInfo(sender, e);
            if (info == null)
                return;
            GetDropHandler((UIElement)sender).DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var info = GetDropInfo(sender, e);
            if (info == null)
                return;
            var handler = GetDropHandler((UIElement)sender);
            handler.DragOver(info);
            if (info.Effects != DragDropEffects.None)
                handler.Drop(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }
    }
}
