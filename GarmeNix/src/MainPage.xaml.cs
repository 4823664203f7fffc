/*
 * Root tabbed page that registers itself with VertexAppManager, colours its tab bar from the user
 * or system theme, and adds five tabs. When it disappears it collapses the quote page's
 * information expander, and the back button sends the user home instead of doing the default back
 * navigation.
 */
namespace GarmeNix
{
	using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    using Syncfusion.XForms.Buttons;
	using VFXConnections;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();
            // The page is registered with the manager before any child tab is created.
            VertexAppManager.Instance.MainPage = this;

#pragma warning disable RECS0018
#pragma warning disable CA1416
            // The dark bar is used when the user picked Dark, or picked nothing and the system
            // requests Dark; a user choice of Light gives the white bar even on a dark system.
            if (global::Xamarin.Forms.Application.Current.UserAppTheme == Xamarin.Forms.OSAppTheme.Dark
                || (global::Xamarin.Forms.Application.Current.UserAppTheme == Xamarin.Forms.OSAppTheme.Unspecified
                && global::Xamarin.Essentials.AppInfo.RequestedTheme == Xamarin.Essentials.AppTheme.Dark))
            {
                 BarBackgroundColor = Color.Black;
                 BarTextColor = Color.White;
                 UnselectedTabColor = Color.LightGray;
            }
            else
            {
                 BarBackgroundColor = Color.White;
                 BarTextColor = Color.Black;
                 UnselectedTabColor = Color.Gray;
            }
#pragma warning restore CA1416
#pragma warning restore RECS0018

            // The order of these calls sets the tab order, so the quote tab comes first.
            Children.Add(new QuoteLazyViewPage());
            Children.Add(new WebChartPage());
            Children.Add(new TradesLazyViewPage());
            Children.Add(new HistoryLazyViewPage());
            Children.Add(new NetTradeLazyViewPage());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // QuotePage may be unset, so the expander is collapsed only when it exists.
            if (VertexAppManager.Instance.QuotePage != null)
            {
                VertexAppManager.Instance.QuotePage.informationBox.MainExpander.IsExpanded = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Both paths return true, so the back press is always consumed; if navigation throws,
            // the exception is swallowed and the page stays.
            try
            {
                App.NavigateToHomePage(true);
                return true;
            }
            catch
            {
                return true;
            }
        }        
    }
}
