/*
 * Code-behind for the page that modifies a pending order. The constructor builds a
 * ModifyManageOrderViewModel from the order, and FillData binds it as the page's context. FillData
 * also sets the ranges, steps and decimal places of the amount, stop-loss and take-profit inputs
 * from the order's symbol settings. Focus handlers clear the view model's flags and fill an empty
 * field through the view model. The amount handler flags values that are missing or below the
 * symbol minimum.
 */
using System;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfNumericUpDown.XForms;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class ModifyManagePage : ContentPage
    {
        ModifyManageOrderViewModel manageOrderViewModel;

        public ModifyManagePage(PendingOrder order)
        {
            InitializeComponent();
            // The view model must exist before FillData runs, because FillData fills it and binds
            // it.
            this.manageOrderViewModel = new ModifyManageOrderViewModel(order);
            FillData(order);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the view model's handler from the symbol's PropertyChanged when the page
            // leaves the screen.
            manageOrderViewModel.Order.OrderSymbol.PropertyChanged -= manageOrderViewModel.Value_PropertyChanged;
        }

        public void FillData(PendingOrder order)
        {
            Title.Text = $"{LocalizationResourceManager.Current.GetValue("ModifyOrder")} #{order.Id}";
            manageOrderViewModel.FillData(order);
            this.BindingContext = manageOrderViewModel;
            txtAmount.Minimum = 0;
            var amount = order.Amount;
            decimal managedAmount = 0;
            // Adds up the amounts of every manage order on the managed position.
            order.ManagedPosition.ManageOrders.ForEach(x =>
            {
                managedAmount += x.Amount;
            });
            // Remaining room for this order. This order's own amount is added back so it is not
            // counted against itself: position 10, manage orders totalling 6 including this
            // order's 2, gives 10 - (6 - 2) = 6, then capped at MaxAmountPerDeal.
            amount = order.ManagedPosition.Amount - (managedAmount - order.Amount);
            if (amount > order.OrderSymbol.MaxAmountPerDeal)
            {
                amount = order.OrderSymbol.MaxAmountPerDeal;
            }
            txtAmount.Maximum = (double)amount;
            // The binding set after the local maximum lets the view model's MaxAmount drive the
            // maximum from here on.
            txtAmount.SetBinding(SfNumericUpDown.MaximumProperty, "MaxAmount");
            txtAmount.MaximumDecimalDigits = (int)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
            txtAmount.StepValue = (double)order.OrderSymbol.MinAmountPerDeal;
            // One price step is TickPip × 10^PipLocation: TickPip 1 with PipLocation -4 gives
            // 0.0001, shown with 4 decimal digits.
            txtSL.StepValue = (double)((decimal)order.OrderSymbol.TickPip * (decimal)Math.Pow(10, order.OrderSymbol.PipLocation));
            txtSL.MaximumDecimalDigits = Math.Abs(order.OrderSymbol.PipLocation);
            txtTP.StepValue = (double)((decimal)order.OrderSymbol.TickPip * (decimal)Math.Pow(10, order.OrderSymbol.PipLocation));
            txtTP.MaximumDecimalDigits = Math.Abs(order.OrderSymbol.PipLocation);

        }

        private void txtTP_Focused(object sender, FocusEventArgs e)
        {
            manageOrderViewModel.TPFocused = false;
            manageOrderViewModel.TPHasError = false;
            // An empty field is filled by the view model when the user focuses it.
            if (txtTP.Value == null)
                manageOrderViewModel.IncreaseTP();
        }

        private void txtSL_Focused(object sender, FocusEventArgs e)
        {
            manageOrderViewModel.SLFocused = false;
            manageOrderViewModel.SLHasError = false;
            if (txtSL.Value == null)
                manageOrderViewModel.IncreaseSL();
        }

        private void txtAmount_Focused(object sender, FocusEventArgs e)
        {
            if (txtAmount.Value == null)
                manageOrderViewModel.IncreaseAmount();
        }


        private void txtSL_Unfocused(object sender, FocusEventArgs e)
        {
            manageOrderViewModel.SLFocused = false;
        }

        private void txtTP_Unfocused(object sender, FocusEventArgs e)
        {
            manageOrderViewModel.TPFocused = false;
        }

        private void txtAmount_ValueChanged(object sender, ValueEventArgs e)
        {
            // A cleared field counts as an invalid amount, and the helper text is shown in
            // brackets.
            if (e.Value == null)
            {
                manageOrderViewModel.HasAmountError = true;
                manageOrderViewModel.AmountError = LocalizationResourceManager.Current.GetValue("InvalidAmount") + "(" + manageOrderViewModel.AmountHelperText+")";
            }
            else if (Decimal.Parse(e.Value.ToString(), System.Globalization.NumberStyles.Float) < manageOrderViewModel.Order.OrderSymbol.MinAmountPerDeal)
            {
                manageOrderViewModel.HasAmountError = true;
                manageOrderViewModel.AmountError = LocalizationResourceManager.Current.GetValue("InvalidAmount") + "(" + manageOrderViewModel.AmountHelperText + ")";
            }
            else
                manageOrderViewModel.HasAmountError = false;
        }
    }
}
