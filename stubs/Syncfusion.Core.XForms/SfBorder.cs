// Stand-in for Syncfusion's SfBorder (Syncfusion.Core.XForms): a ContentView with a border colour,
// width and corner radius (it draws nothing).
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    /// <summary>
    /// Shows its content inside a border.
    /// </summary>
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder), default(Thickness));

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 0d);

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
