/*
 * Gives the partial CartPage content page a parameterless constructor that only loads its
 * XAML-defined layout.
 */
using Acr.UserDialogs;
using Syncfusion.DataSource;
using GarmeNix.Models;
using GarmeNix.ViewsModels;
using MvvmHelpers;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using VFXConnections;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;

namespace GarmeNix.Views
{
	public partial class CartPage : ContentPage
	{
		public CartPage()
		{
			// Builds the controls declared in XAML; named page elements stay null until this runs.
			InitializeComponent();
		}
	}
}
