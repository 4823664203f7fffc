/*
 * Defines a plain data holder for a country entry with three settable string properties.
 */
using Rg.Plugins.Popup.Pages;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public class Country
    {
        public string Icon { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// All three properties stay null until assigned.
        /// </summary>
        public Country()
        {

        }
    }

}
