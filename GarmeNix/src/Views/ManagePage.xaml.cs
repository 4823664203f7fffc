/*
 * Manages an open position on screen: the constructor builds a ManageOrderViewModel from the
 * position, binds the page to it, then sets up the amount, stop-loss and take-profit inputs from
 * the position's symbol settings. Focus handlers record on the view model which input is active
 * and, for an empty field, ask it to supply a starting value. Amount changes are checked against
 * the symbol's minimum deal size. Leaving the page detaches the view model from the symbol's
 * property-change event.
 */
using System;
using System.Globalization;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManagePage : ContentPage
    {
        public ManageOrderViewModel manageOrderViewModel;
        OpenPosition Position;
        public ManagePage(OpenPosition pos)
        {
            manageOrderViewModel = new ManageOrderViewModel(pos);
            this.BindingContext = manageOrderViewModel;
            // FillData must come after InitializeComponent, because it writes to named controls
            // that InitializeComponent creates.
            InitializeComponent();
            FillData(pos);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The symbol's event holds a reference to the view model, so unsubscribing stops a
            // closed page from still receiving symbol updates.
            manageOrderViewModel.Position.PosSymbol.PropertyChanged -= manageOrderViewModel.Value_PropertyChanged;
        }

        public void FillData(OpenPosition pos)
        {
            Position = pos;

            TitleText.Text = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current["ManagePosition"] + string.Format(" #{0}", pos.Id);

            txtAmount.Minimum = pos.Amount >= pos.PosSymbol.MinAmountPerDeal ? (double)pos.PosSymbol.MinAmountPerDeal : (double)pos.Amount;
            // The upper bound is the open amount, so no more than is held can be entered.
            txtAmount.Maximum = (double)pos.Amount;
            txtAmount.Minimum = 0;
            txtAmount.MaximumDecimalDigits = (int)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
            txtAmount.StepValue = (double)pos.PosSymbol.MinAmountPerDeal;

            // Step is TickPip times ten to the PipLocation, e.g. TickPip 1 with PipLocation -4
            // gives 0.0001, and the digit limit below becomes 4.
            txtSL.StepValue = (double)(pos.PosSymbol.TickPip * ((decimal)Math.Pow(10, pos.PosSymbol.PipLocation)));
            // Both fields start empty, which is what lets the focus handlers detect a missing
            // value.
            txtSL.Value = null;
            txtTP.Value = null;
            txtSL.MaximumDecimalDigits = Math.Abs(pos.PosSymbol.PipLocation);
            txtTP.StepValue = (double)(pos.PosSymbol.TickPip * ((decimal)Math.Pow(10, pos.PosSymbol.PipLocation)));
            txtTP.MaximumDecimalDigits = Math.Abs(pos.PosSymbol.PipLocation);
        }

        private void txtTP_Focused(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
        {
            manageOrderViewModel.TPFocused = true;
            manageOrderViewModel.TPHasError = false;

            // Only an empty field is seeded, and the view model's TP is nulled first so it matches
            // the blank input before IncreaseTP runs.
            if(txtTP.Value == null)
            {
                manageOrderViewModel.TP = null;
                manageOrderViewModel.IncreaseTP();
            }
        }

        private void txtSL_Focused(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
        {
            manageOrderViewModel.SLFocused = true;
            manageOrderViewModel.SLHasError = false;

            if(txtSL.Value == null)
            {
                manageOrderViewModel.SL = null;
                manageOrderViewModel.IncreaseSL();
            }
        }

        private void txtAmount_Focused(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
        {
            if(txtAmount.Value == null)
            {
                manageOrderViewModel.IncreaseAmount();
            }
        }

        private void txtSL_Unfocused(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
        {
            manageOrderViewModel.SLFocused = false;
        }

        private void txtTP_Unfocused(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
        {
            manageOrderViewModel.TPFocused = false;
        }

        private void txtAmount_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            // A cleared field and a value below the minimum both raise the same localized message
            // with the helper text appended; e.g. with a minimum of 0.01, entering 0.005 is an
            // error.
            if(e.Value == null)
            {
                manageOrderViewModel.HasAmountError = true;
                manageOrderViewModel.AmountError = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current["InvalidAmount"] + $" ({manageOrderViewModel.AmountHelperText})";
            }
            else if(decimal.Parse(e.Value.ToString(), NumberStyles.Float) < manageOrderViewModel.Position.PosSymbol.MinAmountPerDeal)
            {
                manageOrderViewModel.HasAmountError = true;
                manageOrderViewModel.AmountError = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current["InvalidAmount"] + $" ({manageOrderViewModel.AmountHelperText})";
            }
            else
            {
                // Only the flag is reset, so AmountError keeps its last text.
                manageOrderViewModel.HasAmountError = false;
            }
        }
    }
}
