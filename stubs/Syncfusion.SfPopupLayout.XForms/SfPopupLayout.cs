// Stand-in for Syncfusion's SfPopupLayout and PopupView (Syncfusion.SfPopupLayout.XForms): the
// layout shows its Content; Show() (or IsOpen = true) lays the PopupView, filled from its
// ContentTemplate, over that content, and Dismiss() (or IsOpen = false) takes it away.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>
    /// How the popup appears and goes.
    /// </summary>
    public enum AnimationMode
    {
        Fade
    }

    /// <summary>
    /// Where the popup is laid relative to the layout's content.
    /// </summary>
    public enum ContainMode
    {
        OverlapWithTarget
    }

    /// <summary>
    /// The popup itself: a view whose content is made from ContentTemplate each time it opens.
    /// </summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public AnimationMode AnimationMode { get; set; }

        internal void Fill()
        {
            object content = ContentTemplate?.CreateContent();
            Content = content is ViewCell cell ? cell.View : content as View;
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

        public int AnimationDuration { get; set; }

        public AnimationMode AnimationMode { get; set; }

        public ContainMode ContainMode { get; set; }

        /// <summary>
        /// Whether a tap outside the popup leaves it open.
        /// </summary>
        public bool StaysOpen { get; set; } = true;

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
