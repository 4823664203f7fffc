/*
 * Drives the create and edit alert form for a symbol's price. The user picks one of four
 * conditions (bid above, bid below, ask above, ask below) and a target price. Setting Symbol
 * subscribes to its quote changes and derives pip location, step size and a default price. Setting
 * SelectedIndex or PriceValue, or a quote change, reruns CheckPrices, which sets HasError,
 * ErrorText and the Condition code. CreateAlert sends that code and the price through
 * ClientService, either as a new alert or as an update to one loaded by FillData.
 */
using Syncfusion.XForms.NumericUpDown;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection.Emit;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using MvvmHelpers.Commands;
using GarmeNix.Views;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ViewsModels
{
    public class AlertViewModel : BaseViewModel
    {



        #region Field


        bool hasError;
        string errorText;
        Color priceColor;

        #endregion

        #region Mine
        private int _PipLocation;

        private double _StepValue;


        private int selectedIndex;


        private int _AlertSelectedIndex;

        private decimal priceValue;

        MWSymbol symbol;



        #endregion 


        /// <summary>
        /// True after the symbol constructors, false after FillData; CreateAlert uses it to choose
        /// between create and update.
        /// </summary>
        bool NewAlert;
        /// <summary>
        /// Code "1" to "4" for the chosen condition, set only by CheckPrices.
        /// </summary>
        string Condition;
        public Alert SelectedAlert;


        #region Proporties

        /// <summary>
        /// Recomputed from the shared symbol buffer on every read; only entries with Type 1 that
        /// are visible, in use and have an Id other than 1 are offered.
        /// </summary>
        public List<MWSymbol> Symbols => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values
            .Where(symbol => symbol.Type == 1 && symbol.IsVisible == true && symbol.IsUsed && symbol.Id != 1).ToList();

        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value);
        }

        public string ErrorText
        {
            get => errorText;
            set => SetProperty(ref errorText, value);
        }

        public Color PriceColor
        {
            get => priceColor;
            set => SetProperty(ref priceColor, value);
        }


        public int PipLocation
        {
            get => _PipLocation;
            set
            {
                _PipLocation = value;

                OnPropertyChanged("PipLocation");
            }
        }

        public double StepValue
        {
            get => _StepValue;
            set
            {
                _StepValue = value;

                OnPropertyChanged("StepValue");
            }
        }

        public MWSymbol Symbol
        {
            get => symbol;
            set
            {
                // A null value passes SetProperty and then throws at the next dereference; the
                // empty catch absorbs it, leaving symbol null and the derived values unchanged.
                try
                {
                // Unhooks the previous symbol so its quote changes no longer rerun CheckPrices for
                // this form.
                if (symbol != null)
                    symbol.PropertyChanged -= Symbol_PropertyChanged;
                SetProperty(ref symbol, value);

                // Removing before adding keeps a single subscription when the same instance is
                // assigned again.
                symbol.PropertyChanged -= Symbol_PropertyChanged;
                symbol.PropertyChanged += Symbol_PropertyChanged;
                // Stored as a positive count, e.g. -4 becomes 4.
                PipLocation = Math.Abs(symbol.PipLocation);
                // The picker steps by one tick; for example, PipValue 0.0001 times TickPip 10
                // gives 0.001.
                StepValue = (double)(symbol.PipValue * symbol.TickPip);

                    // The default price sits 20 pips beyond the quote on the chosen side. For
                    // example, bid 1.10500 with PipValue 0.0001 gives 1.10700 for index 0 and
                    // 1.10300 for index 1.
                    switch (SelectedIndex)
                    {
                        case 0:
                            PriceValue = symbol.BidWithSpread + (symbol.PipValue * 20);
                            break;

                        case 1:
                            PriceValue = symbol.BidWithSpread - (symbol.PipValue * 20);
                            break;

                        case 2:
                            PriceValue = symbol.AskWithSpread + (symbol.PipValue * 20);
                            break;

                        case 3:
                            PriceValue = symbol.AskWithSpread - (symbol.PipValue * 20);
                            break;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Public field whose order, index 0 to 3, matches condition codes "1" to "4"; Collection
        /// exposes the same instance for binding.
        /// </summary>
        public ObservableCollection<string> Conditions = new ObservableCollection<string>();

        public ObservableCollection<string> Collection => Conditions;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // The return value of SetProperty is ignored, so colour, default price and
                // validation are recomputed even when the same index is set again.
                SetProperty(ref selectedIndex, value);

                // Ask conditions (indices 2 and 3) use the ask colour, bid conditions the bid
                // colour.
                if (selectedIndex == 2 || selectedIndex == 3)
                {
                    PriceColor = symbol.AskColor;
                }
                else
                {
                    PriceColor = symbol.BidColor;
                }

                // Choosing a condition resets the price to the 20-pip default, replacing any price
                // the user entered.
                switch (SelectedIndex)
                {
                    case 0:
                        PriceValue = symbol.BidWithSpread + (symbol.PipValue * 20);
                        break;

                    case 1:
                        PriceValue = symbol.BidWithSpread - (symbol.PipValue * 20);
                        break;

                    case 2:
                        PriceValue = symbol.AskWithSpread + (symbol.PipValue * 20);
                        break;

                    case 3:
                        PriceValue = symbol.AskWithSpread - (symbol.PipValue * 20);
                        break;
                }

                CheckPrices();
            }
        }


        public int AlertSelectedIndex
        {
            get => _AlertSelectedIndex;
            set => SetProperty(ref _AlertSelectedIndex, value);
        }

        public decimal PriceValue
        {
            get => priceValue;
            set
            {
                // Validation runs on every assignment, including the one made by the SelectedIndex
                // setter.
                SetProperty(ref priceValue, value);

                CheckPrices();
            }
        }

        /// <summary>
        /// Each read builds a new Command instance.
        /// </summary>
        public ICommand CreateAlertCommand => new Command(CreateAlert); 
        #endregion



        #region Implementation
        public AlertViewModel(MWSymbol symbol)
        {
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidLessThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskLessThan"));

            // Set through the property so the subscription and the derived values are set up.
            this.Symbol = symbol;

            NewAlert = true;

            // Written to the field directly, so neither CheckPrices nor a change notification runs
            // for this value.
            priceValue = symbol.BidWithSpread + (symbol.PipValue * 20);
        }



        /// <summary>
        /// Rebuilds the four condition labels from the current localized strings, keeping the index
        /// order, and resets the price field to bid plus 20 pips without notification or
        /// validation.
        /// </summary>
        public void UpdatePage()
        {
            Conditions.Clear();
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidLessThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskLessThan"));
            priceValue = symbol.BidWithSpread + (symbol.PipValue * 20);
        }

        public AlertViewModel()
        {
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidLessThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskLessThan"));

            // Uses the first symbol that Symbols offers.
            this.Symbol = Symbols.FirstOrDefault();

            NewAlert = true;

            priceValue = symbol.BidWithSpread + (symbol.PipValue * 20);
        }

        public AlertViewModel(Alert alert)
        {
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("BidLessThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskGreaterThan"));
            Conditions.Add(LocalizationResourceManager.Current.GetValue("AskLessThan"));

            FillData(alert);
        }

        public void FillData(Alert alert)
        {
            SelectedAlert = alert;
            NewAlert = false;

            MWSymbol NewSymbol;
            // SymbolID is stored as a string and parsed to the buffer's long key; a missing key
            // leaves NewSymbol null.
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(alert.SymbolID), out NewSymbol);

            // Symbol is assigned before SelectedIndex because the index setter reads the symbol's
            // colours and quotes.
            Symbol = NewSymbol;

            // Stored condition codes 1 to 4 map to indices 0 to 3; any other code leaves the index
            // unchanged.
            switch (alert.Condition)
            {
                case 1:
                    SelectedIndex = 0;
                    break;

                case 2:
                    SelectedIndex = 1;
                    break;

                case 3:
                    SelectedIndex = 2;
                    break;

                case 4:
                    SelectedIndex = 3;
                    break;
            }

            // Type is one-based, e.g. Type 2 selects index 1.
            AlertSelectedIndex = alert.Type - 1;

            // Assigned last so the saved price replaces the default that the SelectedIndex setter
            // just computed.
            PriceValue = alert.Value;
        }

        void CreateAlert()
        {
            // A new alert is sent with type 1 and the page stays open.
            if (NewAlert)
            {
                UserDialogs.Instance.ShowLoading("");
                VertexAppManager.Instance.ClientService.CreateAlert(Symbol.Id.ToString(), Condition, PriceValue.ToString(), 1);
                return;
            }

            UserDialogs.Instance.ShowLoading("");
            // For an edit the page is popped first. The update then sends the stored alert's id,
            // SymbolID and Type together with the current Condition and price.
            VertexAppManager.Instance.Navigation.PopAsync();
            VertexAppManager.Instance.ClientService.UpdateAlert(SelectedAlert.AlertId.ToString(), SelectedAlert.SymbolID, Condition, priceValue.ToString(), SelectedAlert.Type);
        }
        #endregion

        #region Checks

        /// <summary>
        /// Quote updates rerun validation, so the error can appear or clear while the entered price
        /// stays the same.
        /// </summary>
        public void Symbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AskWithSpread" || e.PropertyName == "BidWithSpread")
            {
                CheckPrices();
            }
        }

        void CheckPrices()
        {
            // Besides validating, each branch records the Condition code that CreateAlert sends;
            // an index outside 0 to 3 leaves both Condition and HasError as they were.
            switch (selectedIndex)
            {
                case 0:
                    Condition = "1";
                    // The limit is strict: a price equal to the bid is an error, e.g. bid 1.10500
                    // with price 1.10500 reports that it must be greater than 1.10500.
                    if (PriceValue <= symbol.BidWithSpread)
                    {
                        HasError = true;
                        ErrorText = LocalizationResourceManager.Current.GetValue("PriceMustBeGreaterThan") + $" {symbol.BidWithSpread}";

                        return;
                    }

                    HasError = false;
                    break;

                case 1:
                    Condition = "2";

                    // The price must be strictly below the bid; equal counts as an error.
                    if (PriceValue >= symbol.BidWithSpread)
                    {
                        HasError = true;
                        ErrorText = LocalizationResourceManager.Current.GetValue("PriceMustBeLessThan") + $" {symbol.BidWithSpread}";
                        return;
                    }

                    HasError = false;
                    break;

                case 2:
                    Condition = "3";

                    // The price must be strictly above the ask; equal counts as an error.
                    if (PriceValue <= symbol.AskWithSpread)
                    {
                        HasError = true;
                        ErrorText = LocalizationResourceManager.Current.GetValue("PriceMustBeGreaterThan") + $" {symbol.AskWithSpread}";

                        return;
                    }

                    HasError = false;
                    break;

                case 3:
                    Condition = "4";
                    // The price must be strictly below the ask; equal counts as an error.
                    if (PriceValue >= symbol.AskWithSpread)
                    {
                        HasError = true;
                        ErrorText = LocalizationResourceManager.Current.GetValue("PriceMustBeLessThan") + $" {symbol.AskWithSpread}";

                        return;
                    }

                    HasError = false;
                    break;
            }
        } 
        #endregion

        public override void OnCallBack()
        {
        }

    }
}
