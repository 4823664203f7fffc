/*
 * Requests a demo account on the selected server. CreateButtonClicked checks the fields in a fixed
 * order and stops at the first failure, showing a localized toast and writing to the journal. When
 * every check passes, it builds a ClientService for the server's web service, stores it as
 * ClientDemoService, and calls CreateDemoAccount. On success, the returned user name goes into the
 * caller-supplied LoginViewModel and the page is popped. A finally block always restores the
 * loading and enabled state.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace GarmeNix.ViewModels
{
    public class CreateDemoViewModel : BaseViewModel
    {
        public CreateDemoViewModel()
        {
            // The create and login buttons await their handlers inside async lambdas. The
            // select-server button pushes SelectServerPage with this view model.
            CreateButtonCommand = new Command(async () => await CreateButtonClicked());
            LoginButtonCommand = new Command(async () => await LoginButtonClicked());
            SelectServerCommand = new Command(() => SelectServerClicked());
            // This BackCommand hides the base class's BackCommand. It pops
            // Application.Current.MainPage's navigation instead of the shared VertexAppManager
            // navigation.
            BackCommand = new Command(ExecuteBackButton);
        }
        /// <summary>
        /// Must be set before a demo account is created successfully, because the success branch
        /// writes the new user name into it.
        /// </summary>
        public LoginViewModel LoginViewModel { set; get; }

        public ICommand CreateButtonCommand { get; }
        public ICommand LoginButtonCommand { get; }
        public ICommand SelectServerCommand { get; }
        public ICommand BackCommand { get; }

        private string fullname = "";
        public string FullName
        {
            get { return fullname; }
            set
            {
                SetProperty(ref fullname, value);
            }
        }
        private bool _isEnabled = true;
        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }
        private string country = "";
        public string Country
        {
            get { return country; }
            set
            {
                SetProperty(ref country, value);
            }
        }
        private string deposit;
        public string Deposit
        {
            get { return deposit; }
            set
            {
                SetProperty(ref deposit, value);
            }
        }
        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                SetProperty(ref address, value);
            }
        }
        private string phone="";
        public string Phone
        {
            get { return phone; }
            set
            {
                SetProperty(ref phone, value);
            }
        }
        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }
        /// <summary>
        /// Seeded once from the shared login view model's SelectedServer when the object is built.
        /// </summary>
        private Server _selectedServer = VertexAppManager.Instance.LoginViewModel.SelectedServer;
        public Server SelectedServer
        {
            get => _selectedServer;
            set => SetProperty(ref _selectedServer, value);
        }

        public bool FromLogin { get; internal set; }

        private async void SelectServerClicked()
        {
            await VertexAppManager.Instance.Navigation.PushAsync(new SelectServerPage(this));
        }

        

        private void ExecuteBackButton(object obj)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Method to check email format is correct or not.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }


        public static bool IsValidEmail2(string email)
        {
            // Null, empty or whitespace-only input is rejected before any regex work.
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));

                // Examines the domain part of the email and normalizes it.
                string DomainMapper(Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new System.Globalization.IdnMapping();

                    // Pull out and process domain name (throws ArgumentException on invalid)
                    var domainName = idn.GetAscii(match.Groups[2].Value);

                    // The pattern matches from the first '@' to the end. Group 1 is the '@' and
                    // group 2 is the domain, which IdnMapping converts to its ASCII form. An
                    // invalid domain throws ArgumentException, caught below as false; the
                    // replacement is limited to 200 ms.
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


        private bool IsValidPhone(string phone)
        {
            try
            {
                // The length check comes first and allows 8 to 14 characters inclusive. "1234567"
                // fails here, while "12345abc" passes the length check but fails the numeric parse
                // below. A null argument throws inside the try and returns false with no toast.
                if (phone.Length < 8 || phone.Length > 14)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPhoneWithLimit"), true);
                    App.SaveInJournal("Invalid Phone number (digits must be between 8 and 14)");
                    return false;
                }
                decimal _value;
                if (!decimal.TryParse(phone, out _value))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPhone"), true);
                    App.SaveInJournal("Invalid Phone number");
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        private async Task CreateButtonClicked()
        {
            try
            {
                
                // Re-entry is refused while the overlay is already shown.
                if (IsLoading)
                    return;
                if (!App.HasInternetAsync(false))
                {
                    IsLoading = false;
                    return;
                }
                // The ?.Trim() checks reject null, empty and whitespace-only fields. The trimmed
                // values are used only for these checks; the untrimmed fields are what gets sent.
                if (string.IsNullOrEmpty(fullname?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("FullNameError"),true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("FullNameError"));
                    IsLoading = false;
                    return;
                }
                if (string.IsNullOrEmpty(country?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("CountryError"),true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("CountryError"));
                    IsLoading = false;
                    return;
                }
                if (string.IsNullOrEmpty(deposit?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("DepositError"), true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("DepositError"));
                    IsLoading = false;
                    return;
                }
                if (string.IsNullOrEmpty(address?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("AddressError"), true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("AddressError"));
                    IsLoading = false;
                    return;
                }
                if (string.IsNullOrEmpty(email?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptyEmailError"),true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("EmptyEmailError"));
                    IsLoading = false;
                    return;
                }
                if (!IsValidEmail2(email?.Trim()))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidEmailError"), true);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidEmailError"));
                    IsLoading = false;
                    return;
                }
                // IsValidPhone shows its own toast, so this branch only stops.
                if (!IsValidPhone(phone?.Trim()))
                {
                    IsLoading = false;
                    return;
                }

                // Setting IsLoading to true shows the overlay. The IsLoading = false assignments
                // in the earlier failure branches hide it.
                IsLoading = true;

                // A new client is built for every attempt, addressed to the selected server's
                // DomainHostedUrl plus the service file name. It replaces any earlier
                // ClientDemoService.
                VertexAppManager.Instance.ClientDemoService = new ClientService(SelectedServer.DomainHostedUrl + "webservice.svc");

                this.isEnabled = false;

                var res = await VertexAppManager.Instance.ClientDemoService.CreateDemoAccount(
                    fullname,
                    phone,
                    deposit,
                    email,
                    address,
                    country,
                    "");

                // On success, only the new user name is copied and the password is blanked, so the
                // login page must be filled in with the password by hand.
                if (res.IsSuccess)
                {
                    LoginViewModel.UsernameString = res.Value.UserName;
                    LoginViewModel.PasswordString = "";
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("DemoSuccesResult"), false);
                    App.SaveInJournal(LocalizationResourceManager.Current.GetValue("DemoSuccesResult"));
                    await VertexAppManager.Instance.Navigation.PopAsync();
                }
                else
                {
                    App.ToastMSG(res.Error, true);
                }
            }
            catch (Exception e)
            {
                // Any exception is passed to TrackError and then shown in an alert with its
                // message.
                VertexAppManager.Instance.TrackError(e);
                App.AlertMSG("Unable to create demo account, "+e.Message);

            }
            finally
            {
                // Runs on every exit from the try, the early returns included. Each path therefore
                // ends with the overlay hidden and isEnabled set back to true.
                IsLoading = false;
                this.isEnabled = true;
            }
            
        }

        private async Task LoginButtonClicked()
        {
            await VertexAppManager.Instance.Navigation.PopAsync();
        }

        public override void OnCallBack()
        {
        }
    }
}
