// Stand-in for PopupLib (PopupLib.Popup.Symbols, PopupLib.Popup.Base, PopupLib): the symbol's
// more-info view (its name and a button per option) and the popup page that shows a view, pushed
// through Rg.Plugins.Popup.
using System;
using System.Collections.Generic;
using PopupLib.Popup.Base;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PopupLib.Popup.Symbols
{
    /// <summary>
    /// Shows the symbol's Name and a button per option; tapping one closes the popup that shows
    /// this view and runs the option.
    /// </summary>
    public class SymbolMoreInfo : ContentView
    {
        object symbol;
        Dictionary<string, Action> options = new Dictionary<string, Action>();

        public object Symbol
        {
            get => symbol;
            set
            {
                symbol = value;
                Build();
            }
        }

        public Dictionary<string, Action> Options
        {
            get => options;
            set
            {
                options = value;
                Build();
            }
        }

        void Build()
        {
            var title = new Label { BindingContext = symbol, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, "Name");
            var layout = new StackLayout { Padding = new Thickness(20) };
            layout.Children.Add(title);
            foreach (var option in options)
            {
                var button = new Button { Text = option.Key };
                button.Clicked += async (s, e) =>
                {
                    await PopupChief.CurrentPopupNavigation.PopAsync(false);
                    PopupChief.RemoveFromPopupStack(this);
                    option.Value();
                };
                layout.Children.Add(button);
            }
            Content = layout;
        }
    }
}

namespace PopupLib.Popup.Base
{
    /// <summary>
    /// A popup showing view in its middle.
    /// </summary>
    public class BasePopup : PopupPage
    {
        public BasePopup(View view)
        {
            view.VerticalOptions = LayoutOptions.Center;
            Content = view;
        }
    }
}

namespace PopupLib
{
    /// <summary>
    /// The popups open now, and the navigation that shows them.
    /// </summary>
    public static class PopupChief
    {
        static readonly List<BasePopup> PopupStack = new List<BasePopup>();

        public static IPopupNavigation CurrentPopupNavigation => PopupNavigation.Instance;

        /// <summary>
        /// Records popup as open.
        /// </summary>
        public static void AddInPopupStack(BasePopup popup)
        {
            PopupStack.Add(popup);
        }

        /// <summary>
        /// Forgets the popup that shows view.
        /// </summary>
        internal static void RemoveFromPopupStack(View view)
        {
            PopupStack.RemoveAll(p => p.Content == view);
        }
    }
}
