/*
 * Passes edits from the page's numeric fields to the ModifyPositionVM in its BindingContext. An
 * amount change makes the view model recalculate. The SL and TP fields show a stored zero as an
 * empty box while focused, and store zero again if left empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeNix.ViewModel;
using Syncfusion.SfNumericUpDown.XForms;
using GarmeNix.Helpers;
using Syncfusion.XForms.TextInputLayout;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyManagePage : ContentPage
    {
        public ModifyManagePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler casts BindingContext to ModifyPositionVM, so any other bound object throws
        /// InvalidCastException.
        /// </summary>
        private void txtAmount_ValueChanged(object sender, ValueEventArgs e)
        {
            ((ModifyPositionVM)BindingContext).NotifyCalculateValues();
        }
        private void txtSL_Focused(object sender, FocusEventArgs e)
        {
            // Null and nonzero values stay as they are; only a stored zero is cleared so the user
            // can type into an empty box.
            if (((ModifyPositionVM)BindingContext).SL != null && ((ModifyPositionVM)BindingContext).SL == 0)
            {
                txtSL.Value = null;
            }
        }

        private void txtSL_Unfocused(object sender, FocusEventArgs e)
        {
            // Works with the focus handler: a box left empty goes back to zero, so the view model
            // does not keep null.
            if (txtSL.Value == null)
            {
                ((ModifyPositionVM)BindingContext).SL = 0;
            }
        }

        private void txtTP_Focused(object sender, FocusEventArgs e)
        {
            if (((ModifyPositionVM)BindingContext).TP != null && ((ModifyPositionVM)BindingContext).TP == 0 )
            {
                txtTP.Value = null;
            }
        }

        private void txtTP_Unfocused(object sender, FocusEventArgs e)
        {
            if (txtTP.Value == null)
            {
                ((ModifyPositionVM)BindingContext).TP = 0;
            }
        }

        private void txtAmount_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
