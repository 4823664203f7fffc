/*
 * Hosts a QuoteView in a lazy-loading container and registers this page's navigation with the
 * shared app manager. On each appearance it rebuilds the quote page when the manager's reload flag
 * is set, and on disappearance it collapses the information box's main expander.
 */
using Syncfusion.SfBusyIndicator.XForms;
using System.CodeDom.Compiler;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class QuoteLazyViewPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuoteLazyViewPage"/> class.
        /// </summary>
        public QuoteLazyViewPage()
        {
            this.InitializeComponent();

            // Each construction overwrites the manager's shared Navigation, so the most recently
            // built page's navigation is the one held there.
            VertexAppManager.Instance.Navigation = this.Navigation;            

            // LoadViewAsync is not awaited, so when the content isn't loaded yet the constructor
            // returns before the view exists.
            if (lazyView.IsLoaded)
            {
                QuoteView quoteView = (QuoteView)this.lazyView.Content;
                quoteView.informationBox.IsVisible = false;
                quoteView.informationBox.IsVisible = true;
            }
            else
            {
                this.lazyView.LoadViewAsync();
            }
        }

        /// <summary>
        /// Occurs immediately after appearing the view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (VertexAppManager.Instance.ReloadMW && VertexAppManager.Instance.QuotePage != null)
            {
                // The flag is cleared before BuildMW, so one request triggers one rebuild.
                VertexAppManager.Instance.ReloadMW = false;
                VertexAppManager.Instance.QuotePage.BuildMW();
            }

            QuoteView quoteView = (QuoteView)this.lazyView.Content;
        }

        /// <summary>
        /// Occurs after disappearing the view.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            QuoteView quoteView = (QuoteView)this.lazyView.Content;
            // Content may still be null if the lazy load hasn't finished.
            if (quoteView != null)
            {
                quoteView.informationBox.MainExpander.IsExpanded = false;
            }
        }
    }
}
