// Stand-in for the Xamarin Community Toolkit's Expander (Xamarin.CommunityToolkit.UI.Views): a
// header that is always shown and a content that is shown only while IsExpanded.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Shows Header and, below it, Content while IsExpanded; a tap on the header expands or
    /// collapses it. Without Content, the content is made from ContentTemplate the first time it
    /// expands.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnContentChanged((View)o, (View)n));

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        readonly TapGestureRecognizer headerTap;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer();
            headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// The part that is always shown; tapping it expands or collapses.
        /// </summary>
        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// The part shown only while expanded.
        /// </summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// Makes Content when it is first shown, if Content is not set.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(headerTap);
                Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(headerTap);
                Children.Insert(0, newHeader);
            }
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
            {
                Children.Remove(oldContent);
            }
            if (newContent != null)
            {
                newContent.IsVisible = IsExpanded;
                Children.Add(newContent);
            }
        }

        void ShowContent()
        {
            if (Content == null && IsExpanded && ContentTemplate != null)
            {
                Content = (View)ContentTemplate.CreateContent();
            }
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
            }
        }
    }
}
