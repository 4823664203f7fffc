/*
 * Lets the user close one open position against another chosen position, for an amount they pick.
 * The constructor that takes a position builds the view model, sets the amount control's limits
 * and binds the page. Picking a counter position in the picker stores its ID and sets a default
 * amount and a maximum amount. The amount handler turns the close button on or off. The click
 * handler then checks the amount and sends the close request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using VFXConnections;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseByHedgePage : ContentPage
    {
        /// <summary>
        /// Zero means no counter position is picked yet. Button_Clicked refuses to proceed while it
        /// stays zero.
        /// </summary>
        public long SelectedID = 0;
        public IList<OpenPosition> Positions { get; }

        public OpenPosition position { get; private set; }
        CloseByHedgeViewModel closeByHedgeViewModel;
        public CloseByHedgePage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Picks the first entry so the picker handler fills SelectedID, the default amount and
            // MaxAmount before the user acts.
            PosPicker.SelectedIndex = 0;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the view model's handler, so the symbol stops updating and holding the view
            // model once the page is left. A page built without a position has no view model.
            if (closeByHedgeViewModel != null)
                closeByHedgeViewModel.Position.PosSymbol.PropertyChanged -= closeByHedgeViewModel.PosSymbol_PropertyChanged;
        }
        public CloseByHedgePage(OpenPosition pos)
        {
            position = pos;
            InitializeComponent();
            // The title is the localized label followed by the position number, such as "… #1234".
            TitleText.Text = LocalizationResourceManager.Current.GetValue("CloseByHedgePosition") + $" #{position.Id}";
            SubTitleText.Text = pos.PosDesc;
            
            closeByHedgeViewModel = new CloseByHedgeViewModel(pos);
            // Decimal places come from a global setting. The step equals the symbol's minimum deal
            // size, so the arrows move in whole deal units.
            txtAmount.MaximumDecimalDigits = (int)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
            txtAmount.Minimum = 0;
            txtAmount.StepValue = (double)pos.PosSymbol.MinAmountPerDeal;

            // Set last, after the view model exists, so the bindings see a fully built object.
            BindingContext = closeByHedgeViewModel;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (SelectedID != 0)
            {
                var selectedPosition = VertexAppManager.Instance.DataBuffer.GetOpenPosition((long)SelectedID);

                if (txtAmount.Value is null)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptyAmtError"), true);
                    App.SaveInJournal($"Account can't be empty for { VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: { VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                else if (decimal.Parse(txtAmount.Value.ToString(), NumberStyles.Float) > (decimal)closeByHedgeViewModel.MaxAmount || decimal.Parse(txtAmount.Value.ToString(), NumberStyles.Float) < position.PosSymbol.MinAmountPerDeal)
                {
                    // The amount is rejected if it is above the maximum set by the picker handler
                    // or below the symbol's minimum deal size.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                    App.SaveInJournal($"Cannot place order, invalid Amount for { VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: { VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
              
                decimal.TryParse(txtAmount.Value.ToString(), out decimal TotalValue);
                // The amount must be a whole multiple of the minimum deal size. With a minimum of
                // 0.01, 0.015 leaves 0.005 and is refused, while 0.02 leaves 0 and passes.
                if (decimal.Remainder(TotalValue, position.PosSymbol.MinAmountPerDeal) != 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                    App.SaveInJournal($"Cannot place order, invalid Amount for { VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: { VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                else
                { 
                    // IDs and amount are sent as strings. Ask and bid fall back to 1 when the
                    // symbol has no reference symbol.
                    VertexAppManager.Instance.ClientService.CloseByHedge(position.Id.ToString(), SelectedID.ToString(), txtAmount.Value.ToString(), position.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1, position.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);

                    // Leaves this page once the request has been sent.
                    VertexAppManager.Instance.Navigation.PopAsync();
                }
            }
            else
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SelectTicket"), true);
                App.SaveInJournal($"Please Select Ticket for { VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: { VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
            }
        }

        private void PosPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            double maxAmt = 0;
            OpenPosition Pos = PosPicker.SelectedItem as OpenPosition;
            Picker.HelperText = Pos.PosDesc; 
            SelectedID = Pos.Id;  
            // The default is the smaller of the two amounts. For a position of 2.0 against 1.5, it
            // is 1.5.
            if (Pos.Amount < position.Amount)
            {
                txtAmount.Value = (double)Pos.Amount;
                maxAmt = (double)Pos.Amount;
            }
            else
            {
                txtAmount.Value = (double)position.Amount;
                maxAmt =(double)position.Amount;
            }
            // The maximum is also capped by the symbol's per-deal limit. With a limit of 1.0, the
            // maximum becomes 1.0 while the box still shows 1.5, so Button_Clicked refuses the
            // amount until it is lowered.
            if ((decimal)maxAmt > position.PosSymbol.MaxAmountPerDeal)
            { 
                maxAmt = (double)position.PosSymbol.MaxAmountPerDeal;
            }
            // Clears any earlier amount error, since the maximum has just changed.
            closeByHedgeViewModel.AmountHasError = false;
            closeByHedgeViewModel.MaxAmount = maxAmt;
            txtAmount.Value = txtAmount.Value;
        }

        private void txtAmount_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            // Only an empty value or one below the minimum deal size turns the button off. The
            // upper limit and the step rule are checked only on click.
            if (e.Value is null)
            {
                CloseBtn.IsEnabled = false;
                return;
            }
            else if (decimal.Parse(e.Value.ToString(), NumberStyles.Float) < closeByHedgeViewModel.Position.PosSymbol.MinAmountPerDeal)
            {
                CloseBtn.IsEnabled = false;
                return;
            }
            else
            {
                CloseBtn.IsEnabled = true;
            }
        }
    }

}
