using global::System;
using global::System.CodeDom.Compiler;
using global::System.Collections.Generic;
using global::Android.Runtime;
using global::Android.Views;
using global::Android.Widget;
using global::Android.OS;

namespace GarmeNix.Droid
{
	[GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

	}
}
