/*
 * WebView that holds one string callback, set by RegisterAction, cleared by Cleanup and fed by
 * InvokeAction. It also exposes a bindable Uri string that defaults to null and a plain,
 * non-bindable reference to a WebChartPage.
 */
using System;
using Xamarin.Forms;

namespace GarmeNix
{
	public class HybridWebView : WebView
	{
		/// <summary>
		/// A single slot: registering again replaces the previous callback.
		/// </summary>
		Action<string> action;
		WebChartPage webchartpage;
		
		public static readonly BindableProperty UriProperty = BindableProperty.Create(
			propertyName: "Uri",
			returnType: typeof(string),
			declaringType: typeof(HybridWebView),
			defaultValue: default(string));

		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

		public WebChartPage WebChartPage
        {
			set { webchartpage = value; } get { return webchartpage; }
        }

		public void RegisterAction(Action<string> callback)
		{
			action = callback;
		}

		/// <summary>
		/// Cleanup this instance.
		/// </summary>
		public void Cleanup()
		{
			action = null;
		}

		/// <summary>
		/// Invokes the action.
		/// </summary>
		/// <param name="data">Data.</param>
		public void InvokeAction(string data)
		{
			// Null data is dropped as well, so the callback never receives null.
			if (action == null || data == null)
			{
				// no action to perform
				return;
			}
			action(data);
		}
	}
}
