/*
 * Switches the app's language and theme at runtime. FillLanguage queues its work on the main
 * thread, records reload flags on the shared VertexAppManager, and swaps the merged theme
 * dictionary for the text direction and dark/light mode. It then sets the localization culture and
 * pushes fresh localized strings into the segment captions of view models that already exist, and
 * rebuilds some tab pages. SetAppMode separately writes a fixed dark or light palette of hex color
 * strings into the application resources.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using GarmeNix.style;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.Models
{
    /// <summary>
    /// Static state shared across the app: Lang holds the code of the last language applied by
    /// FillLanguage.
    /// </summary>
    public static class Languages
    {
        public enum Mode
        {
            Dark,
            Ligh
        }
        public static string Lang;
        private static bool FirstTime = true;
        public static bool AlreadyChanged = false;
        /// <summary>
        /// Overwrites the same twelve color keys in both branches, so a page that reads them as
        /// dynamic resources follows the switch; any value other than Dark gets the light palette.
        /// </summary>
        public static void SetAppMode(Mode mode)
        {

            if (mode == Mode.Dark)
            {
                Application.Current.Resources["PrimaryColor"] = "#BB86FC";
                Application.Current.Resources["PrimaryVariantColor"] = "#3700B3";
                Application.Current.Resources["SecondaryColor"] = "#03DAC6";
                Application.Current.Resources["SecondaryVariantColor"] = "#03DAC6";
                Application.Current.Resources["BackgroundColor"] = "#121212";
                Application.Current.Resources["SurfaceColor"] = "#121212";
                Application.Current.Resources["ErrorColor"] = "#CF6679";
                Application.Current.Resources["OnPrimaryColor"] = "#000000";
                Application.Current.Resources["OnSecondaryColor"] = "#000000";
                Application.Current.Resources["OnBackgroundColor"] = "#FFFFFF";
                Application.Current.Resources["OnSurfaceColor"] = "#FFFFFF";
                Application.Current.Resources["OnErrorColor"] = "#000000";
            }
            else
            {
                Application.Current.Resources["PrimaryColor"] = "#6200EE";
                Application.Current.Resources["PrimaryVariantColor"] = "#3700B3";
                Application.Current.Resources["SecondaryColor"] = "#03DAC6";
                Application.Current.Resources["SecondaryVariantColor"] = "#018786";
                Application.Current.Resources["BackgroundColor"] = "#FFFFFF";
                Application.Current.Resources["SurfaceColor"] = "#FFFFFF";
                Application.Current.Resources["ErrorColor"] = "#B00020";
                Application.Current.Resources["OnPrimaryColor"] = "#FFFFFF";
                Application.Current.Resources["OnSecondaryColor"] = "#000000";
                Application.Current.Resources["OnBackgroundColor"] = "#000000";
                Application.Current.Resources["OnSurfaceColor"] = "#000000";
                Application.Current.Resources["OnErrorColor"] = "#FFFFFF";
            }
        }

        [Obsolete]
        public static void FillLanguage(string language,bool langChanged, bool themeChanged)
        {
            // The body runs later on the UI thread, so this method returns before the culture or
            // theme has changed and callers cannot assume the new state right after the call.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // On a theme-only change the stored flag is reused, so a pending language
                    // reload is not lost; otherwise the caller's flag becomes the stored one.
                    if (themeChanged)
                        langChanged = VertexAppManager.Instance.LangChanged;
                    else
                        VertexAppManager.Instance.LangChanged = langChanged;

                    // Every reload flag takes the same value, so after a language change each of
                    // these screens is marked to rebuild its data.
                    VertexAppManager.Instance.ReloadHistory = langChanged;
                    VertexAppManager.Instance.ReloadNetTrade = langChanged;
                    VertexAppManager.Instance.ReloadTrade = langChanged;
                    VertexAppManager.Instance.ReloadMW = langChanged;
                    VertexAppManager.Instance.ReloadChart = langChanged;


                    VertexAppManager.Instance.SelectedLanguage = language;
                    var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                    // Arabic and Urdu use the RTL dictionaries. Dark is picked when the user chose
                    // Dark, or chose nothing and the system theme is dark; every other case is
                    // light. Example: "UR" with Unspecified and a dark system gives DarkThemeRTL.
                    if (language == "AR" ||
                         language == "UR")//RightToLeft
                    { 
                        if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                        {
                            // The dictionaries are cleared before the add, so exactly one theme
                            // dictionary stays merged, not one per call.
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new DarkThemeRTL());
                        }
                        else if (Application.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark)
                        {
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new DarkThemeRTL());
                        }
                        else
                        {
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new LightThemeRTL());
                        }
                    }
                    else//LeftToRight
                    {
                        if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                        {
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new DarkTheme());
                        }
                        else if (Application.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark)
                        {
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new DarkTheme());
                        }
                        else
                        {
                            mergedDictionaries.Clear();
                            mergedDictionaries.Add(new LightTheme());
                        }
                    }


                    #region mergedDictionaries

                    // An unrecognized code matches no branch, which leaves the culture, Lang and
                    // FlowDirction as they were, even though an LTR theme dictionary was already
                    // applied above.
                    if (language == "EN")
                    {
                        LocalizationResourceManager.Current.SetCulture(CultureInfo.GetCultureInfo("en"));
                        Lang = "EN";
                        Application.Current.Resources["FlowDirction"] = FlowDirection.LeftToRight;
                        // Only the English branch rebuilds the flyout items, and only when that
                        // view model has been created.
                        if(VertexAppManager.Instance.FlyoutPage1FlyoutViewModel != null)
                        VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.SetFlyoutItems();
                        
                    }
                    else if (language == "AR")
                    {
                        LocalizationResourceManager.Current
                       .SetCulture(CultureInfo.GetCultureInfo("ar"));
                        Lang = "AR";
                        Application.Current.Resources["FlowDirction"] = FlowDirection.RightToLeft;
                    }
                    else if (language == "HI")
                    {
                        Lang = "HI";
                        Application.Current.Resources["FlowDirction"] = FlowDirection.LeftToRight;
                        LocalizationResourceManager.Current
                      .SetCulture(CultureInfo.GetCultureInfo("hi"));
                    }
                    else if (language == "UR")
                    {
                        LocalizationResourceManager.Current
                        .SetCulture(CultureInfo.GetCultureInfo("ur"));

                        Application.Current.Resources["FlowDirction"] = FlowDirection.RightToLeft;
                        Lang = "UR";
                    }
                    #endregion

                    #region QuoteViewModel
                    // These captions are plain strings and do not follow the culture, so they are
                    // reassigned from the resource manager; the indexing needs at least two
                    // segments.
                    if (VertexAppManager.Instance.QuoteViewModel != null &&
                        VertexAppManager.Instance.QuoteViewModel.SegSource != null)
                    {
                        VertexAppManager.Instance.QuoteViewModel.SegSource[0].Text = LocalizationResourceManager.Current.GetValue("Simple");
                        VertexAppManager.Instance.QuoteViewModel.SegSource[1].Text = LocalizationResourceManager.Current.GetValue("Advanced");
                    }
                    #endregion

                    #region TradeViewModel
                    // Both segment lists must exist, and together they need at least five entries
                    // (two plus three) for the indexes below.
                    if (VertexAppManager.Instance.TradeViewModel != null &&
                        VertexAppManager.Instance.TradeViewModel.segmantItems != null &&
                        VertexAppManager.Instance.TradeViewModel.segmantItemsWithFixed !=null)
                    {
                        VertexAppManager.Instance.TradeViewModel.segmantItems[0].Text = LocalizationResourceManager.Current.GetValue("Trade");

                        VertexAppManager.Instance.TradeViewModel.segmantItems[1].Text = LocalizationResourceManager.Current.GetValue("Orders");

                        VertexAppManager.Instance.TradeViewModel.segmantItemsWithFixed[0].Text = LocalizationResourceManager.Current.GetValue("Trade");

                        VertexAppManager.Instance.TradeViewModel.segmantItemsWithFixed[1].Text = LocalizationResourceManager.Current.GetValue("Orders");

                        VertexAppManager.Instance.TradeViewModel.segmantItemsWithFixed[2].Text = LocalizationResourceManager.Current.GetValue("Fixing");

                        // Resetting the selection puts the trade screen back on its first segment
                        // after the captions change.
                        VertexAppManager.Instance.TradeViewModel.selectedIndex = 0;
                    }
                    #endregion

                    #region HistoryPageViewModel
                    // Indexes 0 to 4 mean this list must hold at least five segments.
                    if (VertexAppManager.Instance.HistoryPageViewModel != null &&
                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems != null)
                    {
                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems[0].Text = LocalizationResourceManager.Current.GetValue("Day");

                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems[1].Text = LocalizationResourceManager.Current.GetValue("Week");

                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems[2].Text = LocalizationResourceManager.Current.GetValue("Month");

                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems[3].Text = LocalizationResourceManager.Current.GetValue("All");

                        VertexAppManager.Instance.HistoryPageViewModel.segmantItems[4].Text = LocalizationResourceManager.Current.GetValue("Custom");

                    }
                    #endregion



                    #region addtradePage
                    if (VertexAppManager.Instance.AddTradePage != null &&
                        VertexAppManager.Instance.AddTradePage.tradesViewModel.SegSource!=null)
                    {
                        // Here SegSource holds strings, so whole entries are replaced rather than
                        // a Text property.
                        VertexAppManager.Instance.AddTradePage.tradesViewModel.SegSource[0] = LocalizationResourceManager.Current.GetValue("Trade");
                        VertexAppManager.Instance.AddTradePage.tradesViewModel.SegSource[1] = LocalizationResourceManager.Current.GetValue("Entry");
                    }
                    #endregion

                    #region MvilePage


                    if (VertexAppManager.Instance.WebChartPage != null &&
                        VertexAppManager.Instance.WebChartPage.ChartViewModel != null && 
                        VertexAppManager.Instance.MainPage != null)
                    {


                       // A new chart page replaces tab 1 so it is rebuilt under the new culture
                       // and theme.
                       VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();

                        // Re set child if its the current child
                        if (VertexAppManager.Instance.MainPage.CurrentPage == VertexAppManager.Instance.MainPage.Children[2])
                        {
                            VertexAppManager.Instance.MainPage.Children[2] = new TradesLazyViewPage();
                        }
                       
                    }
                    #endregion

                    // The loading indicator is hidden only when a language or theme change was
                    // requested; langChanged is the value updated above.
                    if (langChanged || themeChanged)
                        UserDialogs.Instance.HideLoading();
                }
                catch (Exception ex)
                {
                    // Errors are reported, not rethrown, and the indicator is still hidden so the
                    // UI does not stay blocked.
                    VertexAppManager.Instance.TrackError(ex);
                    if (langChanged || themeChanged)
                        UserDialogs.Instance.HideLoading();
                }
            });
        }
    }
}
