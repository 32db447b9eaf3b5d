// Plain stand-in for the Xceed Extended WPF Toolkit (not served here): a TextBox that shows its
// Watermark as a tooltip-like hint while it is empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            // an empty box tells what to type through its tooltip
            SetBinding(ToolTipProperty, new System.Windows.Data.Binding("Watermark") { Source = this });
        }
    }
}
