// Plain stand-in for gong-wpf-dragdrop (not served here): an element marked as drag source asks
// its handler for the data when the mouse drags it, and WPF's drag and drop carries it.
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using GongSolutions.Wpf.DragDrop.Utilities;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// This stub's interface declares only StartDrag, so every drag past the threshold asks the
    /// handler for data; gong-wpf-dragdrop's IDragSource also has CanStartDrag, asked before
    /// StartDrag, and callbacks such as Dropped and DragCancelled.
    /// </summary>
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    public class DragInfo
    {
        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop), new PropertyMetadata(null));

        private static readonly DependencyProperty StartProperty = DependencyProperty.RegisterAttached(
            "Start", typeof(Point?), typeof(DragDrop), new PropertyMetadata(null));

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static IDragSource GetDragHandler(UIElement element) => (IDragSource)element.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement element, IDragSource value) => element.SetValue(DragHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= MouseDown;
            element.PreviewMouseMove -= MouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += MouseDown;
                element.PreviewMouseMove += MouseMove;
            }
        }

        private static void MouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            element.SetValue(StartProperty, e.GetPosition(element));
        }

        private static void MouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var start = (Point?)element.GetValue(StartProperty);
            if (start == null || e.LeftButton != MouseButtonState.Pressed || !DragThreshold.Exceeded(start.Value, e.GetPosition(element)))
                return;
            element.SetValue(StartProperty, null);
            IDragSource handler = GetDragHandler(element) ?? (element as FrameworkElement)?.DataContext as IDragSource;
            if (handler == null)
                return;
            var info = new DragInfo { Effects = DragDropEffects.Copy };
            handler.StartDrag(info);
            if (info.Data != null)
                System.Windows.DragDrop.DoDragDrop(element, info.Data, info.Effects);
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class DragThreshold
    {
        /// <summary>Whether the mouse moved far enough from where it was pressed to start a drag.</summary>
        public static bool Exceeded(Point start, Point now)
        {
            return System.Math.Abs(now.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance
                || System.Math.Abs(now.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }
    }
}
