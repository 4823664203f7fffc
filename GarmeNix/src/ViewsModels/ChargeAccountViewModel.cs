/*
 * Charges an account through an online payment gateway. The gateway's URL, key, outlet, action,
 * currency and factor come from the selected server. The view binds Mail and AmountValue, which
 * check themselves and set HasEmailError and HasAmountError. ChargeCommand runs Charge, and
 * StartPaymentProcess then builds the shared RestClient, gets an access token, creates an order,
 * opens PaymentPage and polls RequestOrderStatus until the first payment fails or is captured. The
 * client, account, chargeaccountpage and _orderamount are shared state, so account and
 * chargeaccountpage must be set before the command runs.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using OperationResult;
using RestSharp;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
    public class ChargeAccountViewModel : BaseViewModel
    {

        private string _mail;
        /// <summary>
        /// Default charge amount. AmountValue never stores zero, so this is never replaced by zero.
        /// </summary>
        private decimal _amountvalue = 1000;
        /// <summary>
        /// Copy of _amountvalue taken when the order is built. RequestOrderStatus reports this
        /// copy, not the current AmountValue, once the payment is captured.
        /// </summary>
        private decimal _orderamount;
        private bool _hasemailerror;
        private bool _hasamounterror;
        /// <summary>
        /// Created by StartPaymentProcess and reused by RequestAuthToken, RequestOrder and
        /// RequestOrderStatus, so those methods need StartPaymentProcess to have run first.
        /// </summary>
        private RestClient client;
        /// <summary>
        /// Its names and id form the order reference. Its ClientId and AccountId go with the
        /// captured payment.
        /// </summary>
        internal Account account;
        internal ChargeAccountPage chargeaccountpage;
        /// <summary>
        /// Used only when deserializing responses, so absent or unknown JSON members do not throw.
        /// </summary>
        private JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

        public ChargeAccountViewModel()
        {

        }

        public string Mail
        {
            get
            {
                return _mail;
            }
            set
            {
                // The error flag is recomputed before SetProperty checks for a change, so it is
                // refreshed even when the same address is assigned again.
                HasEmailError = !IsValidEmail2(value);
                SetProperty(ref _mail, value);

            }
        }
        /// <summary>
        /// Returns false for null or blank input, for a domain IdnMapping rejects, and on a regex
        /// timeout. Otherwise it returns the result of the loose shape check below.
        /// </summary>
        public static bool IsValidEmail2(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // The replace pattern starts at the first @, so any later @ ends up inside the domain
            // that IdnMapping receives.
            try
            {
                // Normalize the domain.
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                    RegexOptions.None, TimeSpan.FromMilliseconds(200));

                // Examines the domain part of the email and normalizes it.
                string DomainMapper(Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new IdnMapping();
                    // Pull out and process domain name (throws ArgumentException on invalid).
                    string domainName = idn.GetAscii(match.Groups[2].Value);

                    // Group 1 is the @ itself, so it is put back in front of the converted domain.
                    return match.Groups[1].Value + domainName;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        public bool HasEmailError
        {
            get
            {
                return _hasemailerror;
            }
            set
            {
                SetProperty(ref _hasemailerror, value);

            }
        }

        public bool HasAmountError
        {
            get
            {
                return _hasamounterror;
            }
            set
            {
                SetProperty(ref _hasamounterror, value);
            }
        }

        public decimal AmountValue
        {
            get
            {
                return _amountvalue;
            }
            set
            {

                // Zero raises HasAmountError and leaves the stored amount as it was. Any other
                // value, negatives included, clears the error and is stored.
                if (value == 0)
                {
                    HasAmountError = true;
                }
                else
                {
                    HasAmountError = false;
                    SetProperty(ref _amountvalue, value);
                }

            }
        }

        /// <summary>
        /// Each read builds a new Command that wraps Charge.
        /// </summary>
        public System.Windows.Input.ICommand ChargeCommand
        {
            get
            {
                return new Command(Charge);
            }
        }

        /// <summary>
        /// Shows the loading overlay and starts the payment without awaiting it. Each path through
        /// StartPaymentProcess hides the overlay again.
        /// </summary>
        private void Charge()
        {
            UserDialogs.Instance.ShowLoading("Connecting Payment Gateway...", MaskType.Gradient);
            StartPaymentProcess();
        }

        /// <summary>
        /// Because this is async void, its own catch is the only handler for exceptions from the
        /// flow. They are tracked and shown in an alert.
        /// </summary>
        private async void StartPaymentProcess()
        {
            try
            {
                client = new RestClient(VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentURL);
                UserDialogs.Instance.ShowLoading("Requesting an access token...", MaskType.Gradient);
                Result<AccessTokenResponse, string> result_auth = await RequestAuthToken();
                if (result_auth.IsSuccess)
                {
                    UserDialogs.Instance.ShowLoading("Creating an order...", MaskType.Gradient);
                    // Takes the amount here, so later edits to AmountValue do not change what is
                    // reported after capture.
                    _orderamount = _amountvalue;
                    // Value is the amount times the server's currency factor, truncated by the int
                    // cast: 10.555 × 100 = 1055.5 becomes 1055. A product beyond int range throws
                    // and reaches the catch below. The reference is the trimmed first name, last
                    // name and account id joined by hyphens.
                    OrderRequest order = new OrderRequest
                    {
                        Action = VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentAction,
                        Amount = new Amount
                        {
                            CurrencyCode = VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentCurrencyCode,
                            Value = (int)(_orderamount * VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentCurrencyFactor)
                        },
                        EmailAddress = _mail,
                        OrderReference = string.Format("{0}-{1}-{2}", account.FirstName.Trim(), account.LastName.Trim(), account.AccountId)
                    };

                    Result<OrderResponse, string> result_order = await RequestOrder(result_auth.Value, VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentOutletReference, order);

                    if (result_order.IsSuccess)
                    {
                        // UI steps run on the main thread. The status poll then moves to the
                        // thread pool and is awaited, so this lambda ends only when polling ends.
                        Device.BeginInvokeOnMainThread
                        (
                             async () =>
                             {
                                 UserDialogs.Instance.HideLoading();
                                 await VertexAppManager.Instance.Navigation.PushAsync(new PaymentPage(result_order.Value, account));
                                 await Task.Run(() => RequestOrderStatus(VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentOutletReference, result_order.Value));
                             }
                        );
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("Unable to Creating an order", result_order.Error, "Close");
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Unable to requesting an access token", result_auth.Error, "Close");
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the two requests, such as a null account or an
                // overflowing cast.
                UserDialogs.Instance.HideLoading();
                VertexAppManager.Instance.TrackError(ex);
                UserDialogs.Instance.Alert("Unexpected Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// Posts to the identity endpoint with the server's API key as the Authorization header.
        /// Only 200 OK counts as success, and its body becomes the token. Every failure, thrown or
        /// not, is returned as an error string instead of an exception.
        /// </summary>
        public async Task<Result<AccessTokenResponse, string>> RequestAuthToken()
        {
            try
            {
                RestRequest request = new RestRequest("/identity/auth/access-token", Method.Post);
                request.AddHeader("Authorization", VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer.OnlinePaymentAPIKey);
                request.AddHeader("Content-Type", "application/vnd.ni-identity.v1+json");
                request.AddHeader("Accept", "application/vnd.ni-identity.v1+json");
                // This token source is never cancelled, so the request runs until the client
                // itself stops it.
                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var response = await client.ExecuteAsync(request, cancellationTokenSource.Token);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return Helpers.Error<string>(response.StatusDescription + " " + response.ErrorMessage);
                }

                AccessTokenResponse serverResponse = JsonConvert.DeserializeObject<AccessTokenResponse>(response.Content, settings);


                return Helpers.Ok(serverResponse);
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return Helpers.Error<string>("Unexpected error " + ex.Message);
            }
        }

        public async Task<Result<OrderResponse, string>> RequestOrder(AccessTokenResponse accesstoken, string outletreference, OrderRequest order)
        {
            try
            {
                // Posts the order to the outlet's orders path with the bearer token. Only 201
                // Created counts as success.
                RestRequest request = new RestRequest($"/transactions/outlets/{outletreference}/orders", Method.Post);
                request.AddHeader("Authorization", "Bearer " + accesstoken.Token);
                request.AddHeader("Content-Type", "application/vnd.ni-payment.v2+json");
                request.AddHeader("Accept", "application/vnd.ni-payment.v2+json");
                // Serialized without the settings field, and the resulting string is passed as the
                // JSON body.
                string serializedOrder = JsonConvert.SerializeObject(order);
                request.AddJsonBody(serializedOrder, "application/json");

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var response = await client.ExecuteAsync(request, cancellationTokenSource.Token);
                if (response.StatusCode != System.Net.HttpStatusCode.Created)
                {
                    return Helpers.Error<string>(response.StatusDescription + " " + response.ErrorMessage);
                }

                OrderResponse serverResponse = JsonConvert.DeserializeObject<OrderResponse>(response.Content, settings);

                return Helpers.Ok(serverResponse);
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return Helpers.Error<string>("Unexpected error " + ex.Message);
            }
        }
        /// <summary>
        /// Each pass gets a new token and fetches the order. A failed token request or a non-OK
        /// response just starts the next pass, with no wait between passes.
        /// </summary>
        public async Task RequestOrderStatus(string outletreference, OrderResponse order)
        {
            try
            {
                // Starts empty, so the first state read always counts as a change. Only changes
                // are acted on.
                var state = "";
                while (true)
                {
                    Result<AccessTokenResponse, string> token_result = await RequestAuthToken();
                    if (token_result.IsSuccess)
                    {
                        RestRequest request = new RestRequest($"/transactions/outlets/{outletreference}/orders/{order.Reference}", Method.Get);
                        request.AddHeader("Authorization", "Bearer " + token_result.Value.Token);
                        request.AddHeader("Content-Type", "application/vnd.ni-payment.v2+json");
                        request.AddHeader("Accept", "application/vnd.ni-payment.v2+json");
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        var response = await client.ExecuteAsync(request, cancellationTokenSource.Token);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            OrderStatusResponse serverResponse = JsonConvert.DeserializeObject<OrderStatusResponse>(response.Content,settings);
                            // Reads only the first embedded payment. An empty or missing list
                            // throws, which ends polling through the catch below.
                            if (state != serverResponse._embedded.Payment[0].State)
                            {
                                state = serverResponse._embedded.Payment[0].State;

                                // Lower-cased, so "FAILED" also matches. Any state other than
                                // failed or captured, started included, keeps the loop running.
                                switch (state.ToLower())
                                {
                                    case "started":

                                        break;
                                    case "failed":

                                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("OrderFailed"), false, false);
                                        App.SaveInJournal(string.Format("Order failed... for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                                        Device.BeginInvokeOnMainThread
                                        (
                                            () =>
                                            {
                                                VertexAppManager.Instance.Navigation.RemovePage(chargeaccountpage);
                                            }
                                        );
                                        return;

                                    case "captured":

                                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("OrderSuccessful"), false, false);
                                        App.SaveInJournal(string.Format("Order Successful... for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                                        // Sends the stored amount, a reference of "Online
                                        // Payment-" plus the gateway order reference, and this
                                        // view model to the client service.
                                        VertexAppManager.Instance.ClientService.OnlinePaymentRequest(account.ClientId, account.AccountId, _orderamount, "Online Payment-" + order.Reference, this);
                                        return;

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only tracked. Nothing is shown to the user, and polling stops.
                VertexAppManager.Instance.TrackError(ex);
            }


        }
        /// <summary>
        /// Removes the charge page on the main thread, the same step the failed branch of
        /// RequestOrderStatus takes.
        /// </summary>
        public override void OnCallBack()
        {
            Device.BeginInvokeOnMainThread
            (
                () =>
                {
                    VertexAppManager.Instance.Navigation.RemovePage(chargeaccountpage);
                }
            );
        }
    }
}
