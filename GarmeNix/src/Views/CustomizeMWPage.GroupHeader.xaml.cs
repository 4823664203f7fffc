/*
 * Builds, in code, the ViewCell used as a list group header on this page, and logs an analytics
 * event when the page is constructed. The header is a horizontal stack holding a tappable
 * selection image and a bold, upper-case group name label. The image source comes through a
 * converter and the label color from resources, both looked up first in page resources and then in
 * application resources. A name scope on the cell lets the two views be found by name.
 */
using System;
using System.Collections.Generic;
using Syncfusion.ListView.XForms;
using Microsoft.AppCenter.Analytics;
using GarmeNix.Helper;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class CustomizeMWPage : ContentPage
    {
        #region Constructors
        public CustomizeMWPage()
        {
            this.InitializeComponent();
            // The single property carries the current UTC time as culture-formatted text, and its
            // key repeats the event name.
            Analytics.TrackEvent("Customize MarketWatch  Page Appearing", new Dictionary<string, string> {
                { "Customize MarketWatch  Page Appearing", DateTime.UtcNow.ToString() }
            });
        }
        #endregion

        #region Group header template
        /// <summary>
        /// Page resources take precedence over application resources; a key found in neither gives
        /// null, so callers must cope with a null result.
        /// </summary>
        private object FindPageResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private ViewCell LoadGroupHeaderTemplate()
        {
            var cell = new ViewCell();

            var headerLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                MinimumHeightRequest = 120,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // A dynamic resource, unlike a plain value, keeps the background in step if
            // PrimaryColor is replaced while the page is shown.
            headerLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

            var selectionGroupHeaderImage = new Image
            {
                Margin = new Thickness(10, 0, 0, 0),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                StyleId = "selectionGroupHeaderImage"
            };
            // Path "." binds the whole group object. The converter is null if the resource is
            // missing or not an IValueConverter, and the parameter is null if no element is named
            // listView.
            selectionGroupHeaderImage.SetBinding(Image.SourceProperty, new Binding(".",
                converter: FindPageResource("GroupingSelectionConverter") as IValueConverter,
                converterParameter: this.FindByName("listView")));
            var headerTap = new TapGestureRecognizer();
            // Each built cell subscribes the page's handler to its own recognizer.
            headerTap.Tapped += this.HeaderGroupTapped;
            selectionGroupHeaderImage.GestureRecognizers.Add(headerTap);
            headerLayout.Children.Add(selectionGroupHeaderImage);

            var groupNameLabel = new Label
            {
                Margin = new Thickness(16, 8, 2, 8),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "Calibrilight",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextTransform = TextTransform.Uppercase,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "groupNameLabel"
            };
            groupNameLabel.SetBinding(Label.TextProperty, "Key");
            var whiteColor = FindPageResource("DefaultWhiteColor");
            // A missing or non-Color resource falls back to Color.Default, and the same color is
            // used for both light and dark themes.
            var labelColor = whiteColor is Color ? (Color)whiteColor : Color.Default;
            groupNameLabel.SetAppThemeColor(Label.TextColorProperty, labelColor, labelColor);
            headerLayout.Children.Add(groupNameLabel);

            // Registering the names on the cell's own scope makes each header cell's views
            // findable by name within that cell.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("selectionGroupHeaderImage", selectionGroupHeaderImage);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("groupNameLabel", groupNameLabel);

            cell.View = headerLayout;
            return cell;
        }
        #endregion
    }
}
