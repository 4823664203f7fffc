// Stand-in for Syncfusion's SfPopupLayout and PopupView (Syncfusion.SfPopupLayout.XForms): the
// layout shows its Content; Show() (or IsOpen = true) lays the PopupView, filled from its
// ContentTemplate, over that content, and Dismiss() (or IsOpen = false) takes it away. While
// ShowFooter is set the popup has a footer whose accept button, showing AcceptButtonText, runs
// AcceptCommand and dismisses the popup; its colours come from PopupStyle.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>
    /// How the popup appears and goes.
    /// </summary>
    public enum AnimationMode
    {
        Fade,
        SlideOnLeft,
        Zoom
    }

    /// <summary>
    /// Which buttons the footer shows.
    /// </summary>
    public enum AppearanceMode
    {
        OneButton
    }

    /// <summary>
    /// Where the popup is laid relative to the layout's content.
    /// </summary>
    public enum ContainMode
    {
        OverlapWithTarget
    }

    /// <summary>
    /// The colours and sizes of a popup. The footer's accept button and background follow it; the
    /// other settings are kept only.
    /// </summary>
    public class PopupStyle : Element
    {
        public static readonly BindableProperty AcceptButtonTextColorProperty =
            BindableProperty.Create(nameof(AcceptButtonTextColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty AcceptButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(AcceptButtonBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty FooterBackgroundColorProperty =
            BindableProperty.Create(nameof(FooterBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public Color AcceptButtonTextColor
        {
            get => (Color)GetValue(AcceptButtonTextColorProperty);
            set => SetValue(AcceptButtonTextColorProperty, value);
        }

        public Color AcceptButtonBackgroundColor
        {
            get => (Color)GetValue(AcceptButtonBackgroundColorProperty);
            set => SetValue(AcceptButtonBackgroundColorProperty, value);
        }

        public Color FooterBackgroundColor
        {
            get => (Color)GetValue(FooterBackgroundColorProperty);
            set => SetValue(FooterBackgroundColorProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public Color DeclineButtonTextColor { get; set; }

        public Color DeclineButtonBackgroundColor { get; set; }

        public Color BorderColor { get; set; }

        public double BorderThickness { get; set; }

        public double CornerRadius { get; set; }

        public double HeaderFontSize { get; set; }

        public float BlurRadius { get; set; }

        public bool HasShadow { get; set; }

        public Color OverlayColor { get; set; }

        public double OverlayOpacity { get; set; }
    }

    /// <summary>
    /// The popup itself: a view whose content is made from ContentTemplate each time it opens,
    /// above a footer with an accept button while ShowFooter is set.
    /// </summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);

        public static readonly BindableProperty AcceptButtonTextProperty =
            BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(PopupView), null);

        public static readonly BindableProperty AcceptCommandProperty =
            BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(PopupView), null);

        PopupStyle popupStyle;

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>
        /// The footer's accept button text.
        /// </summary>
        public string AcceptButtonText
        {
            get => (string)GetValue(AcceptButtonTextProperty);
            set => SetValue(AcceptButtonTextProperty, value);
        }

        /// <summary>
        /// Run when the accept button is tapped, before the popup is dismissed.
        /// </summary>
        public ICommand AcceptCommand
        {
            get => (ICommand)GetValue(AcceptCommandProperty);
            set => SetValue(AcceptCommandProperty, value);
        }

        /// <summary>
        /// The popup's colours; it takes its dynamic resources from this view.
        /// </summary>
        public PopupStyle PopupStyle
        {
            get => popupStyle;
            set
            {
                if (popupStyle != null)
                {
                    popupStyle.Parent = null;
                }
                popupStyle = value;
                if (popupStyle != null)
                {
                    popupStyle.Parent = this;
                }
            }
        }

        public AnimationMode AnimationMode { get; set; }

        public AppearanceMode AppearanceMode { get; set; }

        public bool ShowFooter { get; set; } = true;

        /// <summary>
        /// Kept only: the stand-in shows no header (the app gives it no title).
        /// </summary>
        public bool ShowHeader { get; set; } = true;

        public bool ShowCloseButton { get; set; }

        internal void Fill()
        {
            object content = ContentTemplate?.CreateContent();
            var body = content is ViewCell cell ? cell.View : content as View;
            if (!ShowFooter)
            {
                Content = body;
                return;
            }
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            if (body != null)
            {
                grid.Children.Add(body, 0, 0);
            }
            grid.Children.Add(CreateFooter(), 0, 1);
            Content = grid;
        }

        View CreateFooter()
        {
            var acceptButton = new Button { HorizontalOptions = LayoutOptions.End };
            acceptButton.SetBinding(Button.TextProperty, new Binding(nameof(AcceptButtonText), source: this));
            acceptButton.Clicked += (sender, e) => Accept();
            var footer = new ContentView { Content = acceptButton };
            if (popupStyle != null)
            {
                acceptButton.SetBinding(Button.TextColorProperty, new Binding(nameof(PopupStyle.AcceptButtonTextColor), source: popupStyle));
                acceptButton.SetBinding(BackgroundColorProperty, new Binding(nameof(PopupStyle.AcceptButtonBackgroundColor), source: popupStyle));
                footer.SetBinding(BackgroundColorProperty, new Binding(nameof(PopupStyle.FooterBackgroundColor), source: popupStyle));
            }
            return footer;
        }

        /// <summary>
        /// What a tap on the accept button does: runs AcceptCommand, then dismisses the popup.
        /// </summary>
        void Accept()
        {
            var command = AcceptCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            (Parent as SfPopupLayout)?.Dismiss();
        }
    }

    /// <summary>
    /// A layout that holds a content view and, while open, its popup over it.
    /// </summary>
    [ContentProperty("Content")]
    public class SfPopupLayout : Grid
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfPopupLayout), null,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnContentChanged((View)o, (View)n));

        public static readonly BindableProperty PopupViewProperty =
            BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnPopupViewChanged((PopupView)o));

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public PopupView PopupView
        {
            get => (PopupView)GetValue(PopupViewProperty);
            set => SetValue(PopupViewProperty, value);
        }

        /// <summary>
        /// Whether the popup is shown.
        /// </summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public AnimationMode AnimationMode { get; set; }

        public ContainMode ContainMode { get; set; }

        public void Show()
        {
            IsOpen = true;
        }

        public void Dismiss()
        {
            IsOpen = false;
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
            {
                Children.Remove(oldContent);
            }
            if (newContent != null)
            {
                Children.Insert(0, newContent);
            }
        }

        void OnPopupViewChanged(PopupView oldView)
        {
            if (oldView != null && Children.Contains(oldView))
            {
                Children.Remove(oldView);
            }
            OnIsOpenChanged(IsOpen);
        }

        void OnIsOpenChanged(bool open)
        {
            PopupView popup = PopupView;
            if (popup == null)
            {
                return;
            }
            if (open && !Children.Contains(popup))
            {
                popup.Fill();
                popup.HorizontalOptions = LayoutOptions.Center;
                popup.VerticalOptions = LayoutOptions.Center;
                Children.Add(popup);
            }
            else if (!open && Children.Contains(popup))
            {
                Children.Remove(popup);
            }
        }
    }
}

namespace Syncfusion.SfPopupLayout.XForms
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceHolder
    {
    }
}
