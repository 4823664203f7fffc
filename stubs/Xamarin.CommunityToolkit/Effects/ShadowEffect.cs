// Stand-in for the Xamarin Community Toolkit's ShadowEffect (Xamarin.CommunityToolkit.Effects):
// the shadow's colour and opacity, set as attached properties; this phone draws no shadow.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// The shadow a view casts.
    /// </summary>
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty OpacityProperty =
            BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), 0.0);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static double GetOpacity(BindableObject view) => (double)view.GetValue(OpacityProperty);

        public static void SetOpacity(BindableObject view, double value) => view.SetValue(OpacityProperty, value);
    }
}
