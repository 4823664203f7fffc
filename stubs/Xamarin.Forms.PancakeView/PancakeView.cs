// Stand-in for Xamarin.Forms.PancakeView's PancakeView and Border (Xamarin.Forms.PancakeView): a
// ContentView that holds the border it is drawn with; this phone draws nothing.
using Xamarin.Forms;

namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// Shows its content inside a border.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty BorderProperty =
            BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView),
                propertyChanged: (b, o, n) =>
                {
                    if (n != null)
                    {
                        ((Border)n).Parent = (PancakeView)b;
                    }
                });

        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }
    }

    /// <summary>
    /// A border's colour and thickness; it takes the resources of the PancakeView it belongs to.
    /// </summary>
    public class Border : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Border), Color.Default);

        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(int), typeof(Border), 1);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public int Thickness
        {
            get => (int)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }
    }
}
