/*
 * Hosts a HybridWebView on index.html under 40 units of top padding, alerting each invoked string
 * after Hello.
 */
using System;

using Xamarin.Forms;

namespace GarmeNix
{
	public class HybridWebViewPageCS : ContentPage
	{
		public HybridWebViewPageCS()
		{
			var hybridWebView = new HybridWebView
			{
				Uri = "index.html"
			};

			hybridWebView.RegisterAction(data => DisplayAlert("Alert", "Hello " + data, "OK"));

			Padding = new Thickness(0, 40, 0, 0);
			Content = hybridWebView;
		}
	}
}
