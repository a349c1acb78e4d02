// 替身：HandyControl（此处的包源不提供）。这些控件只是 WPF 自带控件的薄子类，
// 只有本插件的 XAML（hc: 前缀）和代码用到的成员。
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class ScrollViewer : System.Windows.Controls.ScrollViewer
    {
        public static readonly DependencyProperty IsInertiaEnabledProperty = DependencyProperty.Register(
            nameof(IsInertiaEnabled), typeof(bool), typeof(ScrollViewer), new PropertyMetadata(false));

        /// <summary>
        /// Only stored in this stub and scrolling never changes, whereas HandyControl's
        /// ScrollViewer scrolls with inertia when it is true.
        /// </summary>
        public bool IsInertiaEnabled
        {
            get => (bool)GetValue(IsInertiaEnabledProperty);
            set => SetValue(IsInertiaEnabledProperty, value);
        }
    }

    public class SimplePanel : System.Windows.Controls.Panel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            var size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(constraint);
                size.Width = System.Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = System.Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement child in InternalChildren) child.Arrange(new Rect(arrangeSize));
            return arrangeSize;
        }
    }

    public class LoadingCircle : System.Windows.Controls.ProgressBar
    {
        public LoadingCircle() { IsIndeterminate = true; }
    }

    public class TextBox : System.Windows.Controls.TextBox { }

    public class ListBox : System.Windows.Controls.ListBox { }

    public class NumericUpDown : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(0d, (d, e) => ((NumericUpDown)d).Text = e.NewValue.ToString()));

        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, System.Math.Max(Minimum, System.Math.Min(Maximum, value)));
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (double.TryParse(Text, out var v) && v != Value) Value = v;
        }
    }

    public static class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(null));

        /// <summary>
        /// Only stored here: no template shows this text, while HandyControl's styles display it as
        /// a hint in empty boxes.
        /// </summary>
        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);
        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);
    }
}
