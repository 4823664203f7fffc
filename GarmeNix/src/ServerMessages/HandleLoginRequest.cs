/*
 * Handles the server's answer to a login. The first parameter is the client ID, and a negative
 * value means the login failed. On failure it clears the data buffers and resets UserInfo. Unless
 * the login was silent, it also removes the user from the saved users. It returns to the login
 * page if the flyout page is on top, then shows a toast. Any other value marks the matching stored
 * user as current and rewrites the user table. A hidden login then only resumes prices and
 * positions. A full login clears account data, reads session settings from fixed parameter
 * positions, and goes on to the OTP page, the disclaimer page or the account request.
 */
namespace GarmeNix.ServerMessages
{
    using Acr.UserDialogs;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin;
    using Xamarin.CommunityToolkit.Helpers;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    internal class HandleLoginRequest : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // Turned off first, so the login-in-progress flag is reset on both outcomes.
            VertexAppManager.Instance.ClientService.IsLogining = false;

            // If the parameter does not parse, TryParse sets LoginClientID to 0, which takes the
            // success branch.
            long.TryParse(ProcessParameters[0], out VertexAppManager.Instance.ClientService.LoginClientID);

            if (VertexAppManager.Instance.ClientService.LoginClientID < 0)
            {

                App.SaveInJournal("Invalid Username or Password");
                UserDialogs.Instance.HideLoading();

                // This branch also clears SymbolsBuffer, which the success branch keeps.
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.PrivsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.MailsBuffers.Clear();
                VertexAppManager.Instance.DataBuffer.AlertsBuffers.Clear();
                VertexAppManager.Instance.DataBuffer.NewsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.DepartmentsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.NetTradeBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.AccountsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Clear();

                VertexAppManager.Instance.ClientService.LoginViewModel.Loading = false;
                VertexAppManager.Instance.ClientService.LoginViewModel.LoadingMsg = "";
                VertexAppManager.Instance.LoginViewModel.UserInfo.Connected = false;

                if (!VertexAppManager.Instance.ClientService.isSilentLogin)
                {
                    // The failed user leaves the lists before the table is rewritten from them (and before
                    // UserInfo is replaced below), so the wait is for the main thread to have done it.
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        VertexAppManager.Instance.LoginViewModel.AllUsersInfoList.Remove(VertexAppManager.Instance.LoginViewModel.UserInfo);
                        VertexAppManager.Instance.LoginViewModel.ServerUsersInfoList.Remove(VertexAppManager.Instance.LoginViewModel.UserInfo);
                    }).Wait();

                    // The table is rewritten from AllUsersInfoList after the removal, so the
                    // failed user is no longer stored.
                    VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                    VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList, typeof(UserInfo));
                    VertexAppManager.Instance.DBConn.db.Commit();
                }

                // Kept before UserInfo is replaced so the journal line below can still name the
                // failed username and account.
                var failedUser = VertexAppManager.Instance.LoginViewModel.UserInfo;
                VertexAppManager.Instance.LoginViewModel.UserInfo = new UserInfo();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The login page replaces the main page only when the top page is the flyout
                    // page, that is, when the user was already inside the app.
                    var pageIndex = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                    var page = VertexAppManager.Instance.Navigation.NavigationStack[pageIndex];
                    if (VertexAppManager.Instance.FlyoutPage1 != null && page.GetType() == VertexAppManager.Instance.FlyoutPage1.GetType())
                    {
                        Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                    }
                });

                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidUsernamePassword"));
                App.SaveInJournal(LocalizationResourceManager.Current.GetValue("InvalidUsernamePassword") + string.Format(" for {0}: {1}", failedUser?.Username, failedUser?.AccountID));
            }
            else
            {
                // Each stored user is written back with IsCurrentLogin true only if both its
                // server name and username match the user logging in. For example, of two saved
                // users on one server, only the one with the matching username gets true.
                var userlist = VertexAppManager.Instance.DBConn.SelectUsernames();

                var tempList = new List<UserInfo>();
                foreach (var user in userlist)
                {
                    if (user.ServerName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName && user.Username == VertexAppManager.Instance.LoginViewModel.UserInfo.Username)
                    {
                        user.IsCurrentLogin = true;
                    }
                    else
                    {
                        user.IsCurrentLogin = false;
                    }

                    tempList.Add(user);
                }

                VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                VertexAppManager.Instance.DBConn.db.InsertAll(tempList, typeof(UserInfo));
                VertexAppManager.Instance.DBConn.db.Commit();

                // A hidden login keeps the buffers and settings. It only marks the connection,
                // restarts prices and requests open positions.
                if (VertexAppManager.Instance.ClientService.IsHiddenLogin)
                {
                    VertexAppManager.Instance.ClientService.IsConnectedToServer = true;
                    VertexAppManager.Instance.ClientService.StartSendPrices();
                    VertexAppManager.Instance.ClientService.GetOpenPositions();

                    return;
                }


                // SymbolsBuffer is not cleared here, unlike on the failed path.
                VertexAppManager.Instance.DataBuffer.PrivsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.MailsBuffers.Clear();
                VertexAppManager.Instance.DataBuffer.AlertsBuffers.Clear();
                VertexAppManager.Instance.DataBuffer.NewsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.DepartmentsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.NetTradeBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.AccountsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Clear();

                // The account and client selections reset to 0 so that nothing from the previous
                // session stays selected.
                VertexAppManager.Instance.SelectedAccount = 0;
                VertexAppManager.Instance.DataBuffer.SelectedAccount = 0;
                VertexAppManager.Instance.DataBuffer.SelectedClient = 0;

                VertexAppManager.Instance.DataBuffer.AccountSummary.ClearData();
                VertexAppManager.Instance.ClientService.IsConnectedToServer = true;


                // Field 36 is read only for servers with isNewDelivery; otherwise OTPEnabled keeps
                // its earlier value.
                if (VertexAppManager.Instance.SelectedServer.isNewDelivery)
                {
                    VertexAppManager.Instance.LoginViewModel.UserInfo.OTPEnabled = ProcessParameters[36] == "1" ? true : false;
                }

                // Field 1 is the session ID and field 3 the globals string.
                long.TryParse(ProcessParameters[1], out VertexAppManager.Instance.ClientService.SID);
                VertexAppManager.Instance.ClientService.SetGlobals(ProcessParameters[3]);

                // Fields 14 and 15 are the client and server GMT offsets, parsed with the
                // invariant culture so that "2.5" reads the same on any device. Fields 16, 18 and
                // 30 are flags, where "1" means true. Field 20 is the last tick time and field 27
                // is GWStep.
                VertexAppManager.Instance.DataBuffer.GmtOffset = double.Parse(ProcessParameters[14], System.Globalization.CultureInfo.InvariantCulture);
                VertexAppManager.Instance.DataBuffer.ReadOnly = ProcessParameters[16] == "1" ? true : false;
                VertexAppManager.Instance.DataBuffer.EnableNews = ProcessParameters[18] == "1" ? true : false;
                VertexAppManager.Instance.DataBuffer.GWStep = long.Parse(ProcessParameters[27]);
                VertexAppManager.Instance.DataBuffer.TermsAccepted = ProcessParameters[30] == "1" ? true : false;
                VertexAppManager.Instance.DataBuffer.LastTickTime = ProcessParameters[20];
                VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt = double.Parse(ProcessParameters[15], System.Globalization.CultureInfo.InvariantCulture);
                VertexAppManager.Instance.LoginViewModel.UserInfo.Connected = true;

                App.SaveInJournal("Client " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + " is Connected Under " + VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName + " Server.");
                // With OTP on, the OTP page is pushed and TermsAccepted is set true. Otherwise,
                // accepted terms lead straight to the account request. Unaccepted terms push the
                // disclaimer page, after first setting TermsAccepted to true.
                if (VertexAppManager.Instance.LoginViewModel.UserInfo.OTPEnabled)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        VertexAppManager.Instance.DataBuffer.TermsAccepted = true;
                        await VertexAppManager.Instance.Navigation.PushAsync(new GarmeNix.Views.OTPPage());
                    });
                }
                else
                {
                    if (VertexAppManager.Instance.DataBuffer.TermsAccepted)
                    {
                        VertexAppManager.Instance.ClientService.getAccounts();
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                       {
                           VertexAppManager.Instance.DataBuffer.TermsAccepted = true;
                           await VertexAppManager.Instance.Navigation.PushAsync(new GarmeNix.Views.DisclaimerPage());
                       });
                    }
                }
            }
        }

        #endregion
    }
}
