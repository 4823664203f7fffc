// Stand-in for ZenvoVan.Extention's GradientLabel (ZenvoVan.Extention): a Label whose text is drawn
// in a gradient from TextColor1 to TextColor2; this phone draws nothing, so it is a Label holding
// the two colours.
using Xamarin.Forms;

namespace ZenvoVan.Extention
{
    /// <summary>
    /// A label whose text goes from TextColor1 to TextColor2.
    /// </summary>
    public class GradientLabel : Label
    {
        public static readonly BindableProperty TextColor1Property =
            BindableProperty.Create(nameof(TextColor1), typeof(Color), typeof(GradientLabel), Color.Default);

        public static readonly BindableProperty TextColor2Property =
            BindableProperty.Create(nameof(TextColor2), typeof(Color), typeof(GradientLabel), Color.Default);

        public Color TextColor1
        {
            get => (Color)GetValue(TextColor1Property);
            set => SetValue(TextColor1Property, value);
        }

        public Color TextColor2
        {
            get => (Color)GetValue(TextColor2Property);
            set => SetValue(TextColor2Property, value);
        }
    }
}
