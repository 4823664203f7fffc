/*
 * Loads the page's XAML-defined layout, then removes all padding around its content.
 */
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using GarmeNix.ViewModels;

namespace GarmeNix.Views
{
    public partial class EditAlertPage : ContentPage
    {
        public EditAlertPage()
        {
            InitializeComponent();

            // Set after InitializeComponent, so this overrides any padding the XAML assigns.
            this.Padding = 0;
        }
    }
}
