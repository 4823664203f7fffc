/*
 * Code-behind for a page that lets the user close part of an open position. FillData must run
 * after a PartialCloseViewModel is set as BindingContext. It passes the position to the view
 * model, caps the closable amount at the symbol's per-deal maximum, and sets the numeric control's
 * range, step and precision. OnDisappearing clears the visibility flag and detaches the view
 * model's symbol handler.
 */
using System;
using System.Globalization;
using GarmeNix.Common;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PartialClosePage : ContentPage
    {
        public bool PageVisible = false;
        public decimal Maximum { get; private set; }
        /// <summary>
        /// The position argument is not read here; the page gets its data later through FillData.
        /// </summary>
        public PartialClosePage(OpenPosition OpenPosition)
        {
            InitializeComponent();
        }

        public void FillData(OpenPosition OpenPosition)
        {
            PageVisible = true;
            TitleText.Text = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("ClosePosition") + $" #{OpenPosition.Id}";
            SubTitleText.Text = OpenPosition.PosDesc;
            PartialCloseViewModel.FillData(OpenPosition);

            txtAmount.MaximumDecimalDigits = (int)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;

            // Maximum is the smaller of the position amount and the symbol's per-deal cap. For
            // example, amount 5 with cap 2 gives 2, and amount 1 with cap 2 gives 1. Equal values
            // take the else branch with the same result.
            if (OpenPosition.Amount > OpenPosition.PosSymbol.MaxAmountPerDeal)
            {
                Maximum = OpenPosition.PosSymbol.MaxAmountPerDeal;
                PartialCloseViewModel.Amount = (double)OpenPosition.Amount;
            }
            else
            {
                Maximum = OpenPosition.Amount;
                PartialCloseViewModel.Amount = (double)OpenPosition.Amount;
            }
            txtAmount.StepValue = (double)OpenPosition.PosSymbol.MinAmountPerDeal;
            PartialCloseViewModel.MinAmount = Convert.ToDecimal(VFXUtils.SetAmmount(OpenPosition.PosSymbol.MinAmountPerDeal, OpenPosition.PosSymbol));
            PartialCloseViewModel.MaxAmount = Convert.ToDecimal(VFXUtils.SetAmmount(Maximum, OpenPosition.PosSymbol));
            PartialCloseViewModel.AmountHelperText = $"{Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Min")}: {PartialCloseViewModel.MinAmount}, " +
                                                     $"{Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Max")}:{PartialCloseViewModel.MaxAmount} {OpenPosition.PosSymbol.AmountUnitDescription}";
            txtAmount.Minimum = Convert.ToDouble(PartialCloseViewModel.MinAmount);
            txtAmount.Maximum = Convert.ToDouble(PartialCloseViewModel.MaxAmount);
            // This overrides the amount set in the branch above, so the control starts at the full
            // closable maximum.
            PartialCloseViewModel.Amount = Convert.ToDouble(PartialCloseViewModel.MaxAmount);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            PageVisible = false;
            // The handler is removed through the page held by VertexAppManager, not through this
            // instance's BindingContext.
            VertexAppManager.Instance.PartialClosePage.PartialCloseViewModel.Position.PosSymbol.PropertyChanged -= VertexAppManager.Instance.PartialClosePage.PartialCloseViewModel.PosSymbol_PropertyChanged;
        }

        private void txtAmount_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            if (decimal.Parse(e.Value.ToString(), NumberStyles.Float) == 0 && decimal.Parse(e.OldValue.ToString(), NumberStyles.Float) == 0)
            {
                return;
            }
        }




        /// <summary>
        /// This returns null when BindingContext is not a PartialCloseViewModel, so FillData needs
        /// the context set first.
        /// </summary>
        public PartialCloseViewModel PartialCloseViewModel => this.BindingContext as PartialCloseViewModel;

    }
}
