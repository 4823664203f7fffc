// Stand-in for Syncfusion's SfShimmer (Syncfusion.Core.XForms): while IsActive it shows a
// placeholder box in place of its content, else its content.
using Xamarin.Forms;

namespace Syncfusion.XForms.Shimmer
{
    /// <summary>
    /// The shape of the placeholder.
    /// </summary>
    public enum ShimmerTypes
    {
        Persona,
        Profile,
        Article,
        Video,
        Feed,
        Shopping,
        CirclePersona,
        SquarePersona
    }

    /// <summary>
    /// A loading placeholder for its content.
    /// </summary>
    [ContentProperty("Content")]
    public class SfShimmer : ContentView
    {
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SfShimmer), true,
                propertyChanged: (b, o, n) => ((SfShimmer)b).UpdateContent());

        View content;
        readonly BoxView placeholder = new BoxView { Color = Color.LightGray };

        public SfShimmer()
        {
            UpdateContent();
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public ShimmerTypes Type { get; set; }

        /// <summary>
        /// The view shown once IsActive is false.
        /// </summary>
        public new View Content
        {
            get => content;
            set { content = value; UpdateContent(); }
        }

        void UpdateContent()
        {
            base.Content = IsActive ? placeholder : content;
        }
    }
}
