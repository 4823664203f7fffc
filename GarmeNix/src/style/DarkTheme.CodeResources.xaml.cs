/*
 * Fills a dark-theme resource dictionary with a font size, colors, image sources, control styles
 * and message strings. Several styles take their colors from ThemeSetter, which turns a pair of
 * light and dark keys into an app-theme binding.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace GarmeNix.style
{
    public partial class DarkTheme : ResourceDictionary
    {
		/// <summary>
		/// Every color key must be added before a ThemeSetter call names it, because ThemeSetter
		/// reads the key straight from this dictionary.
		/// </summary>
		private void InitializeComponent()
		{
			double defaultFontSize = 14;

			#region [DarkMode General Font Size]
			this.Add("defaultFontSize", defaultFontSize);
			var lablestyle = new Style(typeof(Label));
			lablestyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new DynamicResource("defaultFontSize") });
			this.Add(lablestyle);

			var buttonstyle = new Style(typeof(Button));
			buttonstyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = new DynamicResource("defaultFontSize") });
			this.Add(buttonstyle);


			var entystyle = new Style(typeof(Entry));
			entystyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = new DynamicResource("defaultFontSize") });
			this.Add(entystyle);
			#endregion
			#region [DarkMode Colors]

			this.Add("PageBackgroundColor", Color.FromRgb(23, 30, 38));
			this.Add("PageBackgroundColor1", Color.FromRgb(023, 030, 038));
			this.Add("BackgroundColor", Color.FromRgb(23, 30, 38));
			this.Add("ListViewColor", Color.FromRgb(23, 30, 38));
			this.Add("PrimaryColor", Color.FromRgb(32, 56, 123));
			this.Add("SecoundaryColor", Color.FromRgb(255, 255, 255));
			this.Add("TertiaryColor", Color.FromRgb(255, 255, 255));
			this.Add("TransparentColor", Color.Transparent);
			this.Add("PageTitleColor", Color.FromRgb(255, 255, 255));
			//Page1 Brokers
			this.Add("BtnBackBgColor", Color.FromRgb(31, 38, 48));
			this.Add("BtnBackBorderColor", Color.FromRgb(32, 38, 47));
			this.Add("icon_arrow_back", (ImageSource)"icon_arrow_back_white");
			this.Add("JrnlFrmBgColor", Color.FromRgb(31, 38, 48));
			this.Add("JrnlFrmBorderColor", Color.FromRgb(224, 228, 245));
			this.Add("JrnlContentTimeColor", Color.FromRgb(255, 255, 255));
			this.Add("JrnlContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("JrnlAddBorderColor", Color.FromRgb(225, 228, 244));
			this.Add("JrnlBgColor", Color.FromRgb(225, 228, 244));
			this.Add("ic_feather_calender", (ImageSource)"ic_feather_calender_white");
			//Page2 Register
			this.Add("AlrtBidTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AlrtBidTextValueColor", Color.FromRgb(71, 158, 235));
			this.Add("AlrtLineColor", Color.FromRgb(122, 131, 146));
			this.Add("AlrtContentBorderColor", Color.FromRgb(122, 131, 146));
			this.Add("AlrtValueSuggestionTextColor", Color.FromRgb(239, 92, 92));
			this.Add("AlrtContentTextValueColor", Color.FromRgb(255, 255, 255));
			this.Add("AlrtValueSuggestionTextColor1", Color.FromRgb(255, 255, 255));
			this.Add("ComboboxBgColor", Color.FromRgb(31, 38, 48));
			this.Add("ComboboxTextColor", Color.FromRgb(133, 142, 157));
			this.Add("ComboboxBorderColor", Color.FromRgb(122, 131, 146));
			//Page4 PopUp Detail
			this.Add("DetlLineColor", Color.FromRgb(122, 131, 146));
			this.Add("DetlContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("DetlContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("DetlContentBorderColor", Color.FromRgb(122, 131, 146));
			this.Add("DetlContentHeaderTextValueColor", Color.FromRgb(133, 142, 157));
			this.Add("SetContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("SetChngPassTextColor", Color.FromRgb(133, 142, 157));
			this.Add("SetContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("SetContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("SetContentBorderColor", Color.Transparent);
			this.Add("SetTrendingBgColor", Color.FromRgb(23, 30, 38));
			this.Add("ic_arrow_forword", (ImageSource)"ic_arrow_forword_white");
			this.Add("ic_dark_theme", (ImageSource)"ic_dark_theme_white");
			this.Add("ic_Lang", (ImageSource)"ic_lang_dark");
			this.Add("ic_fingure", (ImageSource)"ic_fingure_white");
			this.Add("ic_display", (ImageSource)"ic_display_white");
			this.Add("ic_pointer", (ImageSource)"ic_pointer_white");
			this.Add("ic_dollar", (ImageSource)"ic_dollar_white");
			this.Add("ic_help", (ImageSource)"ic_help_white");
			this.Add("ic_terms", (ImageSource)"ic_terms_white");
			this.Add("ic_mike", (ImageSource)"ic_mike_white");
			this.Add("ic_privacy", (ImageSource)"ic_privacy_white");
			this.Add("ic_info", (ImageSource)"ic_info_white");
			//Page5 News History
			this.Add("NwsContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("NwsContentDescriptionTextColor", Color.FromRgb(255, 255, 255));
			this.Add("NwsContentDateTextColor", Color.FromRgb(133, 142, 157));
			this.Add("ic_news", (ImageSource)"ic_news_white");

			this.Add("DrawerBgColor", Color.FromRgb(23, 30, 38));
			this.Add("DrawerContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("DrawerContentTextColor", Color.FromRgb(255, 255, 255));
			this.Add("ic_quote_selected", (ImageSource)"ic_quote_dark");

			//Page6 
			this.Add("ic_cross", (ImageSource)"ic_cross_white");
			this.Add("ic_chart_light", (ImageSource)"ic_chart_dark");
			this.Add("ic_bell_selected", (ImageSource)"ic_bell_dark");
			this.Add("ic_eye_selected", (ImageSource)"ic_eye_dark");
			this.Add("ic_hide_eye_selected", (ImageSource)"ic_hide_eye_dark");
			this.Add("ic_details_selected", (ImageSource)"ic_details_dark");
			this.Add("SelectAllTextColor", Color.FromRgb(142, 141, 142));
			this.Add("TrdFrmBgColor", Color.FromRgb(31, 38, 48));
			this.Add("TrdFrmBorderColor", Color.FromRgb(122, 131, 146));
			this.Add("TrdContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("TrdAmountTextColor", Color.FromRgb(133, 142, 157));
			this.Add("TrdContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("TrdLowerBgColor", Color.FromRgb(196, 69, 62));
			this.Add("TrdLowerTextColor", Color.FromRgb(255, 255, 255));
			this.Add("TrdLineColor", Color.FromRgb(122, 131, 146));
			this.Add("TrdSubContentTextColor", Color.FromRgb(255, 255, 255));
			this.Add("TrdSubContentValueTextColor", Color.FromRgb(133, 142, 157));
			this.Add("TrdInverseBgColor", Color.FromRgb(241, 243, 245));
			this.Add("TrdInverseTextColor", Color.FromRgb(32, 56, 123));
			this.Add("TrdDoubleBgColor", Color.FromRgb(32, 56, 123));
			this.Add("TrdDoubleTextColor", Color.FromRgb(255, 255, 255));
			this.Add("ic_box_unchecked", (ImageSource)"ic_box_unchecked_dark");
			this.Add("ic_box_checked", (ImageSource)"ic_box_checked");
			this.Add("ic_down_polygon", (ImageSource)"ic_down_polygon");
			this.Add("ic_polygon", (ImageSource)"ic_down_polygon_white");
			//Page8 History
			this.Add("HstContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("HstLotBgColor", Color.FromRgb(255, 255, 255));
			this.Add("HstSellBgColor", Color.FromRgb(79, 168, 79));
			this.Add("HstBuyBgColor", Color.FromRgb(196, 69, 62));
			this.Add("HstContentTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstSubContentBgColor", Color.FromRgb(241, 243, 245));
			this.Add("HstLotTextValueColor", Color.FromRgb(32, 56, 123));
			this.Add("HstLotTextColor", Color.FromRgb(142, 141, 142));
			this.Add("HstCommentTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstLimitTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstLineColor", Color.FromRgb(122, 131, 146));
			//Page9 MnFR
			this.Add("mngFrmBgColor", Color.FromRgb(31, 38, 48));
			this.Add("mngFrmBorderColor", Color.FromRgb(65, 112, 173));
			this.Add("mngImgBgColor", Color.FromRgb(241, 243, 245));
			this.Add("mngContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("mngCompanyValueTextColor", Color.FromRgb(65, 112, 173));
			this.Add("mngCompanyTextColor", Color.FromRgb(133, 142, 157));
			this.Add("mngFrmContentBorderColor", Color.FromRgb(122, 131, 146));
			this.Add("mngCloseBgColor", Color.FromRgb(23, 30, 38));
			//Page9 Tree
			this.Add("TreeContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("TreeContentBorderColor", Color.Transparent);
			this.Add("TreeContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("TreeContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("TreeLineColor", Color.FromRgb(122, 131, 146));
			this.Add("TreeCollapsBgColor", Color.FromRgb(23, 30, 38));
			this.Add("TreeSearchBorderColor", Color.Transparent);
			this.Add("ic_plus", (ImageSource)"ic_plus_white");
			this.Add("ic_minus", (ImageSource)"ic_minus_white");
			this.Add("ic_user", (ImageSource)"ic_user_white");

			//Page11 His Search

			this.Add("HstryFrmBgColor", Color.FromRgb(31, 38, 48));
			this.Add("HstryFrmBorderColor", Color.FromRgb(122, 131, 146));
			this.Add("HstrySearchBorderColor", Color.Transparent);
			this.Add("HstryContentHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstryContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("HstryContentCloseTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstryContentProfitTextColor", Color.FromRgb(79, 168, 79));
			this.Add("HstrDrawerContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("HstryLineColor", Color.FromRgb(122, 131, 146));
			this.Add("HstrDateRangeHeaderTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstryBackBgColor", Color.FromRgb(241, 243, 245));
			this.Add("HstryChkRptBgColor", Color.FromRgb(32, 56, 123));
			this.Add("HstryChkRptTextColor", Color.FromRgb(255, 255, 255));
			this.Add("HstryBackTextColor", Color.FromRgb(32, 56, 123));


			this.Add("ic_filter", (ImageSource)"ic_filter_white");
			this.Add("ic_calender", (ImageSource)"ic_calender_white");
			this.Add("ic_filter_white", (ImageSource)"ic_filter_white");
			this.Add("ic_calender_white", (ImageSource)"ic_calender_white");

			//Home Tab

			this.Add("ic_quote", (ImageSource)"ic_quote_dark1");
			this.Add("ic_quote_tab_selected", (ImageSource)"ic_quote_tab_selected_white");
			this.Add("ic_chart", (ImageSource)"ic_chart_dark");
			this.Add("ic_chart_selected", (ImageSource)"ic_chart_selected_white");
			this.Add("ic_trade", (ImageSource)"ic_trade_dark");
			this.Add("ic_trade_selected", (ImageSource)"ic_trade_selected_selected");
			this.Add("ic_history", (ImageSource)"ic_history_dark");
			this.Add("ic_history_selected", (ImageSource)"ic_history_selected_white");
			this.Add("ic_new_trade", (ImageSource)"ic_new_trade_dark");
			this.Add("ic_new_trade_selected", (ImageSource)"ic_new_trade_selected_white");

			this.Add("TextBoxFocusColor", Color.FromRgb(133, 138, 142));
			this.Add("TextBoxUnFocusColor", Color.FromRgb(133, 138, 142));
			this.Add("BoxViewColor", Color.FromRgb(225, 228, 244));
			this.Add("FilterDefaultColor", Color.FromRgb(31, 38, 48));
			this.Add("FilterBgColor", Color.FromRgb(31, 38, 48));
			this.Add("FilterSelectedColor", Color.FromRgb(32, 56, 123));
			this.Add("OriantationBGColor", Color.FromRgb(31, 38, 48));
			this.Add("SegmentBorderColor", Color.FromRgb(31, 38, 48));
			this.Add("SegmentDisableTextColor", Color.FromRgb(133, 142, 157));
			this.Add("SegmentFontColor", Color.FromRgb(142, 141, 142));
			this.Add("SegmentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("SearchBorderColor", Color.FromRgb(135, 142, 156));
			this.Add("SearchBarBackground", Color.FromRgb(31, 38, 48));
			this.Add("SearchBarPlaceholderTextColor", Color.FromRgb(133, 142, 157));
			this.Add("Gray-900", Color.FromRgb(49, 49, 49));
			this.Add("White", Color.FromRgb(255, 255, 255));
			this.Add("SearchTextColor", Color.FromRgb(133, 142, 157));
			this.Add("GrdFilterTabBgColor", Color.FromRgb(31, 38, 48));

			this.Add("LightOnBackgroundColor", Color.FromRgb(000, 000, 000));
			this.Add("DarkOnBackgroundColor", Color.FromRgb(255, 255, 255));

			this.Add("SliderBgColor", Color.FromRgb(32, 56, 123));
			this.Add("BalanceTextColor", Color.FromRgb(255, 255, 255));
			this.Add("SliderContentBgColor", Color.FromRgb(133, 142, 157));
			this.Add("SliderContentTextColor", Color.FromRgb(49, 49, 49));
			this.Add("SliderContentLineColor", Color.FromRgb(31, 38, 48));
			this.Add("polygon1", (ImageSource)"polygon");
			this.Add("ic_polygon_selected", (ImageSource)"ic_polygon_selected");
			this.Add("icon_filter_selected", (ImageSource)"icon_filter_selected");

			this.Add("ic_moon", (ImageSource)"ic_moon_dark");
			this.Add("ic_lock", (ImageSource)"ic_lock_dark");

			#endregion

			#region [Entry]
			var entrystyle = new Style(typeof(Entry));

			entrystyle.Setters.Add(ThemeSetter(Entry.TextColorProperty, "LightOnBackgroundColor", "DarkOnBackgroundColor"));
			
			entrystyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 14d });
			this.Add("EntryStyle", entrystyle);

			var numericUpDownStyle = new Style(typeof(Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown));
			numericUpDownStyle.Setters.Add(new Setter { Property = Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown.TextColorProperty, Value = new DynamicResource("PageTitleColor") });
			this.Add("SfNumericUpDownStyle", numericUpDownStyle);

			var textInputLayoutStyle = new Style(typeof(Syncfusion.XForms.TextInputLayout.SfTextInputLayout));
			textInputLayoutStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.FocusedColorProperty, Value = new DynamicResource("TextBoxFocusColor") });
			textInputLayoutStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.UnfocusedColorProperty, Value = new DynamicResource("TextBoxUnFocusColor") });
			this.Add("SfTextInputLayoutStyle", textInputLayoutStyle);

			var loginTextInputLayoutStyle = new Style(typeof(Syncfusion.XForms.TextInputLayout.SfTextInputLayout));
			loginTextInputLayoutStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.FocusedColorProperty, Value = new DynamicResource("TextBoxFocusColor") });
			loginTextInputLayoutStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.TextInputLayout.SfTextInputLayout.UnfocusedColorProperty, Value = new DynamicResource("TextBoxUnFocusColor") });
			this.Add("LoginSfTextInputLayoutStyle", loginTextInputLayoutStyle);

			#endregion

			#region [Image]

			var imgstylemenu = new Style(typeof(Image));
			imgstylemenu.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"ic_menu_selected" });
			this.Add("icon_menu", imgstylemenu);


			var imgstyleDownPoly = new Style(typeof(Image));
			imgstyleDownPoly.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"ic_polygon_selected" });
			this.Add("polygon", imgstyleDownPoly);

			var imgFilterPoly = new Style(typeof(Image));
			imgFilterPoly.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"icon_filter" });
			this.Add("icon_filter", imgFilterPoly);

			var imgPlusPoly = new Style(typeof(Image));
			imgPlusPoly.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"icon_plus" });
			this.Add("icon_plus", imgPlusPoly);

			var imgSearch = new Style(typeof(Image));
			imgSearch.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"icon_search" });
			this.Add("icon_search", imgSearch);


			#endregion

			#region [Label]


			var LabelStyle = new Style(typeof(Label));
			LabelStyle.Setters.Add(ThemeSetter(Label.TextColorProperty, "LightOnBackgroundColor", "DarkOnBackgroundColor"));

			LabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
			this.Add("SmallLabelStyle", LabelStyle);


			this.Add("BottomTabBgColor", Color.FromRgb(31, 38, 48));
			this.Add("BottomTabTextColor", Color.FromRgb(133, 142, 157));
			this.Add("BottomTabSelectedTextColor", Color.FromRgb(255, 255, 255));
			//Page10
			this.Add("AdvFrmBgColor", Color.FromRgb(31, 38, 48));
			this.Add("AdvFrmBorderColor", Color.FromRgb(135, 142, 156));
			this.Add("AdvSpreadTextColor", Color.FromRgb(133, 142, 157));
			this.Add("AdvSalerBgColor", Color.FromRgb(196, 69, 62));
			this.Add("AdvSalerTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvBtnSalerColor", Color.FromRgb(241, 243, 245));
			this.Add("AdvBtnSalerTextColor", Color.FromRgb(32, 56, 123));
			this.Add("AdvLowerBgColor", Color.FromRgb(196, 69, 62));
			this.Add("AdvLowerTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvLowerTextValueColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvCuruncyTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvTimeTextColor", Color.FromRgb(133, 142, 157));
			this.Add("AdvBuyerBgColor", Color.FromRgb(79, 168, 79));
			this.Add("AdvBuyerTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvBtnBuyerColor", Color.FromRgb(241, 243, 245));
			this.Add("AdvBtnBuyerTextColor", Color.FromRgb(32, 56, 123));
			this.Add("AdvHignBgColor", Color.FromRgb(102, 166, 89));
			this.Add("AdvHignTextColor", Color.FromRgb(255, 255, 255));
			this.Add("AdvHignTextValueColor", Color.FromRgb(255, 255, 255));
			//AdvHorizontial

			this.Add("AlrtAddBgColor", Color.FromRgb(31, 38, 48));
			this.Add("AlrtAddBorderColor", Color.FromRgb(32, 38, 47));
			this.Add("AlrtTitleColor", Color.FromRgb(255, 255, 255));
			this.Add("AlrtContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("AlrtContentTitleColor", Color.FromRgb(255, 255, 255));
			this.Add("AlrtContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("AlrtContentMainBgColor", Color.FromRgb(32, 56, 123));
			this.Add("AlrtContentMainTextColor", Color.FromRgb(255, 255, 255));
			this.Add("ic_bell", (ImageSource)"ic_bell");

			this.Add("AdvHorHeadBgColor", Color.FromRgb(31, 38, 48));
			this.Add("AdvHorHeadTextColor", Color.FromRgb(133, 142, 157));
			this.Add("AdvHorContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("AdvHorContentTextColor", Color.FromRgb(133, 142, 157));
			this.Add("AdvHorContentSalerTextColor", Color.FromRgb(196, 69, 62));
			this.Add("AdvHorContentBuyurTextColor", Color.FromRgb(79, 168, 79));


			#endregion

			#region [CustomImage]

			var imgellipsstyle = new Style(typeof(FFImageLoading.Forms.CachedImage));
			imgellipsstyle.Setters.Add(new Setter { Property = FFImageLoading.Forms.CachedImage.SourceProperty, Value = (ImageSource)"icon_ellips_dark" });
			this.Add("icon_ellips", imgellipsstyle);



			#endregion
			#region [Left Drawer]

			this.Add("MenuOffsetStartPointBgColor", Color.FromRgb(32, 38, 47));
			this.Add("MenuOffsetEndPointBgColor", Color.FromRgb(24, 30, 37));
			this.Add("MenuOffsetStartPointUserColor", Color.FromRgb(252, 195, 46));
			this.Add("MenuOffsetEndPointUserColor", Color.FromRgb(199, 126, 25));
			this.Add("MenuUserTextColor", Color.FromRgb(224, 228, 245));
			this.Add("MenuUserTypeColor", Color.FromRgb(32, 56, 123));
			this.Add("MenuTitleColor", Color.FromRgb(241, 243, 245));

			#endregion

			#region [New Trade]
			this.Add("NTTitleColor", Color.FromRgb(255, 255, 255));
			this.Add("NContentBgColor", Color.FromRgb(31, 38, 48));
			this.Add("NTContentBorderColor", Color.FromRgb(135, 142, 156));
			this.Add("NTCuruncyTextColor", Color.FromRgb(133, 142, 157));
			this.Add("NTStatusTextColor", Color.FromRgb(133, 142, 157));
			this.Add("NTNetWorthTextColor", Color.FromRgb(133, 142, 157));
			this.Add("NTNetWorthValueTextColor", Color.FromRgb(255, 255, 255));
			this.Add("NTSellValueTextColor", Color.FromRgb(79, 168, 79));
			this.Add("NTExpanderBgColor", Color.FromRgb(133, 142, 157));
			this.Add("NTExpanderTextColor", Color.FromRgb(31, 38, 48));
			this.Add("NTExpanderTextValueColor", Color.FromRgb(31, 38, 48));
			this.Add("LeadIndicatorColor1", Color.FromRgb(31, 38, 48));
			this.Add("LongCurruncyColor", Color.FromRgb(79, 168, 79));
			this.Add("ShortCurruncyColor", Color.FromRgb(196, 69, 62));

			#endregion

			#region [ColorCode]

			this.Add("DarkPrimaryColor", Color.FromRgb(000, 000, 000));
			this.Add("DarkPrimaryVariantColor", Color.FromRgb(32, 56, 123));
			this.Add("DarkSecondaryColor", Color.FromRgb(3, 218, 198));
			this.Add("DarkSecondaryVariantColor", Color.FromRgb(1, 135, 134));
			this.Add("DarkBackgroundColor", Color.FromRgb(31, 27, 36));
			this.Add("DarkSurfaceColor", Color.FromRgb(31, 27, 36));
			this.Add("DarkErrorColor", Color.FromRgb(207, 102, 121));
			this.Add("DarkOnPrimaryColor", Color.FromRgb(31, 27, 36));
			this.Add("DarkOnSecondaryColor", Color.FromRgb(31, 27, 36));
			this.Add("SettingsDarkColor", Color.FromRgb(39, 36, 47));
			this.Add("DarkOnSurfaceColor", Color.FromRgb(255, 255, 255));
			this.Add("DarkOnErrorColor", Color.FromRgb(31, 27, 36));
			this.Add("DarkOnSettingsPrimaryColorColor", Color.FromRgb(47, 52, 60));
			this.Add("DarkOnSettingsSecodnaryColorColor", Color.FromRgb(51, 57, 66));
			this.Add("SearchDarkColor", Color.FromRgb(58, 59, 60));

			this.Add("LightPrimaryVariantColor", Color.FromRgb(32, 56, 123));
			this.Add("LightSecondaryColor", Color.FromRgb(3, 218, 198));
			this.Add("LightSecondaryVariantColor", Color.FromRgb(1, 135, 134));
			this.Add("LightBackgroundColor", Color.FromRgb(255, 255, 255));
			this.Add("LightSurfaceColor", Color.FromRgb(255, 255, 255));
			this.Add("LightErrorColor", Color.FromRgb(176, 0, 32));
			this.Add("LightOnPrimaryColor", Color.FromRgb(255, 255, 255));
			this.Add("LightOnSecondaryColor", Color.FromRgb(000, 000, 000));
			this.Add("LightOnSurfaceColor", Color.FromRgb(000, 000, 000));
			this.Add("LightOnErrorColor", Color.FromRgb(255, 255, 255));
			this.Add("DisabledBackgroundColor", Color.FromRgb(239, 239, 239));
			this.Add("LightOnSettingsPrimaryColorColor", Color.WhiteSmoke);
			this.Add("LightOnSettingsSecodnaryColorColor", Color.FromRgb(255, 255, 255));

			#region [DefaultColor]

			this.Add("DefaultBlueColor", Color.FromRgb(000, 122, 255));
			this.Add("DefaultDrawerBlueColor", Color.FromRgb(27, 81, 128));
			this.Add("DefaultWhiteColor", Color.FromRgb(255, 255, 255));
			this.Add("DefaultBlackColor", Color.FromRgb(000, 000, 000));
			this.Add("DefaultGreyColor", Color.FromRgb(174, 174, 174));
			this.Add("DefaulLighttGreyColor", Color.FromRgb(241, 241, 241));
			this.Add("DefaulGoldColor", Color.FromRgb(255, 255, 255));
			this.Add("DefauldRedColor", Color.FromRgb(000, 000, 000));
			#endregion

			#region [BoxView]

			var horizontalBoxStyle = new Style(typeof(BoxView));

			horizontalBoxStyle.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.FromHex("#454D59") });
			horizontalBoxStyle.Setters.Add(new Setter { Property = BoxView.VerticalOptionsProperty, Value = LayoutOptions.Center });

			horizontalBoxStyle.Setters.Add(new Setter { Property = BoxView.HeightRequestProperty, Value = 1d });
			horizontalBoxStyle.Setters.Add(new Setter { Property = BoxView.BackgroundColorProperty, Value = Color.FromHex("#454D59") });
			this.Add("HorizontalSeparatorStyle", horizontalBoxStyle);



			#endregion

			#region [Button]
			var buttonStyle = new Style(typeof(Button));


			buttonStyle.Setters.Add(ThemeSetter(Button.BackgroundColorProperty, "LightSurfaceColor", "DarkSurfaceColor"));
			buttonStyle.Setters.Add(ThemeSetter(Button.TextColorProperty, "LightOnSurfaceColor", "DarkOnSurfaceColor"));
			buttonStyle.Setters.Add(new Setter { Property = Button.HeightRequestProperty, Value = 40d });
			buttonStyle.Setters.Add(new Setter { Property = Button.WidthRequestProperty, Value = 190d });
			buttonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 10 });

			this.Add("ButtonStyle", buttonStyle);
			#endregion

			#region [SearchBar]


			var searchbarstyle = new Style(typeof(SearchBar));
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.FontSizeProperty, Value = 16d });
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.PlaceholderProperty, Value = "Search" });
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.FontFamilyProperty, Value = "Calibrilight" });

			searchbarstyle.Setters.Add(new Setter { Property = FFImageLoading.Forms.CachedImage.MarginProperty, Value = new Thickness(3) });
			searchbarstyle.Setters.Add(ThemeSetter(SearchBar.TextColorProperty, "LightOnBackgroundColor", "DarkOnBackgroundColor"));
			searchbarstyle.Setters.Add(ThemeSetter(SearchBar.BackgroundColorProperty, "DefaulLighttGreyColor", "SearchDarkColor"));
			searchbarstyle.Setters.Add(ThemeSetter(SearchBar.CancelButtonColorProperty, "LightOnBackgroundColor", "DarkOnBackgroundColor"));
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.PlaceholderColorProperty, Value = Color.Gray });
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
			searchbarstyle.Setters.Add(new Setter { Property = SearchBar.HeightRequestProperty, Value = 40d });
			this.Add("SearchBarStyle", searchbarstyle);





			#endregion

			#region [Button]

			var buttonAddToCartStyle = new Style(typeof(Syncfusion.XForms.Buttons.SfButton));
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Value = new DynamicResource("LightPrimaryVariantColor") });
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.TextColorProperty, Value = Color.White });
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.CornerRadiusProperty, Value = new Thickness(30) });
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.MarginProperty, Value = new Thickness(2, 5, 2, 5) });
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.VerticalOptionsProperty, Value = LayoutOptions.Center });
			buttonAddToCartStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.HorizontalOptionsProperty, Value = LayoutOptions.Center });
			this.Add("AddtoCartButton", buttonAddToCartStyle);


			var buttonAddToCartStyleDisabled = new Style(typeof(Syncfusion.XForms.Buttons.SfButton));
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Value = new DynamicResource("DisabledBackgroundColor") });
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.TextColorProperty, Value = Color.Black });
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.CornerRadiusProperty, Value = new Thickness(30) });
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.MarginProperty, Value = new Thickness(2, 5, 2, 5) });
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.VerticalOptionsProperty, Value = LayoutOptions.Center });
			buttonAddToCartStyleDisabled.Setters.Add(new Setter { Property = Syncfusion.XForms.Buttons.SfButton.HorizontalOptionsProperty, Value = LayoutOptions.Center });
			this.Add("AddtoCartButtonDisabled", buttonAddToCartStyleDisabled);

			#endregion
			#region [TabbedShell]
			var tabItemStyle = new ControlTemplate(() =>
			{
				try
				{

					return new ContentView
					{
						ControlTemplate = new ControlTemplate
						{
						}
					};
				}
				catch (Exception ex)
				{
					return null;
				}
			});
			this.Add("TabItemTemplate", tabItemStyle);

			#endregion

			#region [ErrorMessage]

			this.Add("OK", "OK");
			this.Add("FullNameError", "Full name cannot be empty");
			this.Add("AddressError", "Address cannot be empty");
			this.Add("CountryError", "Country cannot be empty");
			this.Add("DepositError", "Deposit cannot be empty");
			this.Add("InvalidMobileError", "Invalid mobile number");
			this.Add("EmptyMobileError", "Mobile cannot be empty");
			this.Add("EmptyEmailError", "Email address cannot be empty");
			this.Add("InvalidEmailError", "Invalid email address");
			this.Add("DemoSuccesResult", "Please check your Email for login details");
			this.Add("SelectServer", "Select Broker First");

			#endregion

			#endregion



		}

		private Setter ThemeSetter(BindableProperty property, string lightKey, string darkKey)
		{
			var setter = new Setter { Property = property };
			var serviceProvider = new XamlServiceProvider();
			// ProvideValue needs a target, so the setter's Value property is registered as the
			// binding's target.
			serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter, this }, typeof(Setter).GetRuntimeProperty("Value"), new NameScope()));
			// The indexer reads the color values at this moment, so the binding keeps those colors
			// rather than later changes to the keys.
			var themeBinding = new AppThemeBindingExtension { Light = this[lightKey], Dark = this[darkKey] };
			setter.Value = ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
			return setter;
		}
    }
}
