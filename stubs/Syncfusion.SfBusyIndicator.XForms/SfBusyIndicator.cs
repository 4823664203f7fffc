// Stand-in for Syncfusion's SfBusyIndicator (Syncfusion.SfBusyIndicator.XForms): a Xamarin.Forms
// ActivityIndicator in a view box of ViewBoxWidth x ViewBoxHeight with the Title under it, running
// and shown while IsBusy.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    /// <summary>
    /// The indicator's animation.
    /// </summary>
    public enum AnimationTypes
    {
        CircularMaterial
    }

    /// <summary>
    /// A busy indicator with a title.
    /// </summary>
    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), true);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default);

        public static readonly BindableProperty ViewBoxWidthProperty =
            BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), -1d);

        public static readonly BindableProperty ViewBoxHeightProperty =
            BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), -1d);

        public SfBusyIndicator()
        {
            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            indicator.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(TextColor), source: this));
            indicator.SetBinding(WidthRequestProperty, new Binding(nameof(ViewBoxWidth), source: this));
            indicator.SetBinding(HeightRequestProperty, new Binding(nameof(ViewBoxHeight), source: this));
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            var box = new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { indicator, title } };
            box.SetBinding(IsVisibleProperty, new Binding(nameof(IsBusy), source: this));
            Content = box;
        }

        /// <summary>
        /// Whether the indicator runs and shows.
        /// </summary>
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double ViewBoxWidth
        {
            get => (double)GetValue(ViewBoxWidthProperty);
            set => SetValue(ViewBoxWidthProperty, value);
        }

        public double ViewBoxHeight
        {
            get => (double)GetValue(ViewBoxHeightProperty);
            set => SetValue(ViewBoxHeightProperty, value);
        }

        /// <summary>
        /// The stub only stores AnimationType and always shows the platform's plain
        /// ActivityIndicator, whereas Syncfusion's control draws the animation this property names.
        /// </summary>
        public AnimationTypes AnimationType { get; set; }
    }
}
