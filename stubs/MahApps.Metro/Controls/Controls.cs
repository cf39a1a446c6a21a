// Stand-ins for MahApps.Metro's TransitioningContentControl, ProgressRing and MetroProgressBar
// (the package is not served here): plain WPF controls without the animations.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class TransitioningContentControl : ContentControl
    {
    }

    /// <summary>An indeterminate bar shown only while IsActive is true.</summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(true, (d, e) => ((ProgressRing)d).Apply()));

        public ProgressRing()
        {
            IsIndeterminate = true;
            Width = 200;
            Height = 10;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Apply();
        }

        public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }

        private void Apply()
        {
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}

namespace MahApps.Metro.Controls
{
    /// <summary>Stand-in for MahApps' TextBoxHelper: the watermark text is stored, not drawn.</summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper));

        public static string GetWatermark(DependencyObject obj) { return (string)obj.GetValue(WatermarkProperty); }
        public static void SetWatermark(DependencyObject obj, string value) { obj.SetValue(WatermarkProperty, value); }
    }
}
