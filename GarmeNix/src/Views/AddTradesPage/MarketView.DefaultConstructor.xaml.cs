/*
 * Constructs the market view, loading its XAML-declared layout and child controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.AddTradesPage
{
	public partial class MarketView : ContentView
	{
		public MarketView ()
		{
			InitializeComponent ();
		}
	}
}
