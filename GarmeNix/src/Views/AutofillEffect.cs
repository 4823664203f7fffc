/*
 * Routing effect resolved to the platform effect registered under its ID, carrying an autofill
 * content type.
 */
using System;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public class AutofillEffect : RoutingEffect
    {
        public AutofillContentType Type { get; set; }
        public AutofillEffect() : base("PasswordAutofillSample.AutofillEffect")
        {
        }
    }
}
