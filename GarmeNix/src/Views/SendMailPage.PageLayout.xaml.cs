/*
 * Builds the send-mail screen in code and binds its recipient, subject, message and send controls
 * to a new SendMailViewModel.
 */
using Microsoft.AppCenter.Analytics;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.PopupLayout;
using GarmeNix.CustomControls;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views {
	public partial class SendMailPage : global::Xamarin.Forms.ContentPage {
		private CustomEntry recievers;
		/// <summary>
		/// Opens and closes with IsPopupVisible, and its OK button runs SelectDeptCommand.
		/// </summary>
		private SfPopupLayout Filterpopup;

		private void InitializeComponent() {
			BindingBase Translate(string text) => ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);

			SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor1");
			SetDynamicResource(FlowDirectionProperty, "FlowDirction");
			NavigationPage.SetHasNavigationBar(this, false);
			BindingContext = new SendMailViewModel();

			var rootLayout = new StackLayout {
				Margin = new Thickness(0, 0, 0, 0),
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				Spacing = 0
			};

			var headerGrid = new Grid {
				Margin = new Thickness(0, -15, 0, 0),
				Padding = new Thickness(10, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var titleLabel = new Label {
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			titleLabel.SetBinding(Label.TextProperty, Translate("SendMail"));
			titleLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
			headerGrid.Children.Add(titleLabel);

			var backBorder = new SfEffectsView {
				Margin = new Thickness(5, 0, 0, 0),
				Padding = new Thickness(0),
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TouchDownEffects = SfEffects.None,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 30
			};
			backBorder.SetDynamicResource(BackgroundColorProperty, "BtnBackBorderColor");
			backBorder.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(30));

			var backButton = new SfEffectsView {
				Margin = new Thickness(1),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TouchDownEffects = SfEffects.Ripple,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			backButton.SetDynamicResource(BackgroundColorProperty, "BtnBackBgColor");
			backButton.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(30));
			backButton.SetBinding(SfEffectsView.TouchDownCommandProperty, "BackCommand");

			var backIcon = new Image {
				HeightRequest = 12,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 12
			};
			backIcon.SetDynamicResource(Image.SourceProperty, "icon_arrow_back");

			backButton.Content = backIcon;
			backBorder.Content = backButton;
			headerGrid.Children.Add(backBorder);
			rootLayout.Children.Add(headerGrid);

			var formGrid = new Grid {
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				ColumnSpacing = 8,
				RowSpacing = 8
			};
			formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
			formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
			formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(66, GridUnitType.Star) });
			formGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
			formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
			formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

			var receiversFrame = new Frame {
				Margin = new Thickness(10, 3, 10, 3),
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				CornerRadius = 10,
				HasShadow = false
			};
			receiversFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");
			Grid.SetRow(receiversFrame, 0);
			Grid.SetColumn(receiversFrame, 0);
			Grid.SetColumnSpan(receiversFrame, 2);

			var receiversLayout = new StackLayout {
				Padding = new Thickness(0),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var toLabel = new Label {
				Margin = new Thickness(8, 0, 8, 0),
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				WidthRequest = 60
			};
			toLabel.SetBinding(Label.TextProperty, Translate("To"));
			toLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
			receiversLayout.Children.Add(toLabel);

			recievers = new CustomEntry {
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Start,
				PlaceholderColor = Color.Gray,
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				StyleId = "recievers"
			};
			recievers.SetBinding(Entry.PlaceholderProperty, Translate("ReceiverUsername"));
			recievers.SetBinding(Entry.TextProperty, "SenderUsernames", BindingMode.TwoWay);
			recievers.SetDynamicResource(Entry.TextColorProperty, "PageTitleColor");
			receiversLayout.Children.Add(recievers);

			var senderTypeButton = new Button {
				Margin = new Thickness(5),
				Padding = new Thickness(10, 0),
				CornerRadius = 10,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.White
			};
			senderTypeButton.SetDynamicResource(BackgroundColorProperty, "PrimaryColor");
			senderTypeButton.Clicked += TapGestureRecognizer_Tapped;
			senderTypeButton.SetBinding(Button.TextProperty, "SelectedSenderType");
			receiversLayout.Children.Add(senderTypeButton);

			receiversFrame.Content = receiversLayout;
			formGrid.Children.Add(receiversFrame);

			var subjectFrame = new Frame {
				Margin = new Thickness(10, 3),
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				CornerRadius = 10,
				HasShadow = false
			};
			subjectFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");
			Grid.SetRow(subjectFrame, 1);
			Grid.SetColumn(subjectFrame, 0);
			Grid.SetColumnSpan(subjectFrame, 2);

			var subjectLayout = new StackLayout {
				Padding = new Thickness(0),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var subjectLabel = new Label {
				Margin = new Thickness(8, 0, 8, 0),
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			subjectLabel.SetBinding(Label.TextProperty, Translate("Subject"));
			subjectLabel.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
			subjectLayout.Children.Add(subjectLabel);

			var subjectEntry = new CustomEntry {
				FontSize = 14,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				PlaceholderColor = Color.Gray,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			subjectEntry.SetBinding(Entry.PlaceholderProperty, Translate("MsgSub"));
			subjectEntry.SetBinding(Entry.TextProperty, "Subject", BindingMode.TwoWay);
			subjectEntry.SetDynamicResource(Entry.TextColorProperty, "PageTitleColor");
			subjectLayout.Children.Add(subjectEntry);

			subjectFrame.Content = subjectLayout;
			formGrid.Children.Add(subjectFrame);

			var messageFrame = new Frame {
				Margin = new Thickness(10, 3),
				Padding = new Thickness(3),
				BackgroundColor = Color.Transparent,
				CornerRadius = 10,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			messageFrame.SetDynamicResource(Frame.BorderColorProperty, "AlrtContentBorderColor");
			Grid.SetRow(messageFrame, 2);
			Grid.SetColumn(messageFrame, 0);
			Grid.SetColumnSpan(messageFrame, 2);

			var messageEditor = new CustomEditor {
				AutoSize = EditorAutoSizeOption.TextChanges,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				PlaceholderColor = Color.Gray,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			messageEditor.SetBinding(Editor.PlaceholderProperty, Translate("UrMsg"));
			messageEditor.SetBinding(Editor.TextProperty, "Message");
			messageEditor.SetDynamicResource(Editor.TextColorProperty, "PageTitleColor");

			messageFrame.Content = messageEditor;
			formGrid.Children.Add(messageFrame);

			var sendButton = new Button {
				Margin = new Thickness(10, 2, 10, 2),
				CornerRadius = 10,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Fill,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			Grid.SetRow(sendButton, 3);
			Grid.SetColumn(sendButton, 0);
			Grid.SetColumnSpan(sendButton, 2);
			sendButton.SetDynamicResource(BackgroundColorProperty, "PrimaryColor");
			sendButton.SetBinding(Button.CommandProperty, "SendMailCommand");
			sendButton.SetBinding(Button.TextProperty, Translate("SendMail"));
			formGrid.Children.Add(sendButton);

			rootLayout.Children.Add(formGrid);

			Filterpopup = new SfPopupLayout {
				Padding = new Thickness(0),
				StyleId = "Filterpopup"
			};
			Filterpopup.SetBinding(SfPopupLayout.IsOpenProperty, "IsPopupVisible");

			var popupView = new PopupView {
				AnimationMode = global::Syncfusion.XForms.PopupLayout.AnimationMode.SlideOnLeft,
				HeightRequest = 600,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				ShowCloseButton = true,
				ShowHeader = false,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			popupView.SetBinding(PopupView.AcceptButtonTextProperty, Translate("OK"));
			popupView.SetBinding(PopupView.AcceptCommandProperty, "SelectDeptCommand");

			var popupStyle = new PopupStyle {
				AcceptButtonBackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				BorderThickness = 0,
				HeaderFontSize = 0
			};
			((global::Xamarin.Forms.Internals.IDynamicResourceHandler)popupStyle).SetDynamicResource(PopupStyle.AcceptButtonTextColorProperty, "PageTitleColor");
			((global::Xamarin.Forms.Internals.IDynamicResourceHandler)popupStyle).SetDynamicResource(PopupStyle.FooterBackgroundColorProperty, "PageBackgroundColor1");
			((global::Xamarin.Forms.Internals.IDynamicResourceHandler)popupStyle).SetDynamicResource(PopupStyle.HeaderBackgroundColorProperty, "PageBackgroundColor1");
			popupView.PopupStyle = popupStyle;

			popupView.ContentTemplate = new DataTemplate(CreateTradeList);

			Filterpopup.PopupView = popupView;
			rootLayout.Children.Add(Filterpopup);

			Content = rootLayout;
		}
	}
}
