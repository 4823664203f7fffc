/*
 * Turns the account list from the login acknowledgement into Account objects in the shared
 * accounts buffer, then picks one account as current. The saved AccountID preference is tried
 * first, then the login user's AccountID, then the first buffered account with a positive id. A
 * chosen account has its ids copied into the data buffer, client service and user data, is stored
 * in the local database, and symbol loading starts. With no account, the user entry is dropped
 * from the lists and database, a toast is shown and the session logs out to the home page.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace GarmeNix.ServerMessages
{
    class HandleAccountsRequest : ServerResult
    {
        public void DoAction(List<string> ProcessParameters)       // parse acoounts info we got in login ack
        {
            foreach (string acc in ProcessParameters)
            {
                var account = new Account();
                // Each entry is one "R,@"-separated record: 0 account id, 1 client id, 2 parent
                // id, 3–6 name parts, 7 light office, 8 locked, 9 account type, 10 client type, 14
                // demo, 15 username, 17 read-only, 22 optional email.
                string[] info = acc.Split(new string[] { "R,@" }, StringSplitOptions.None);
                try
                {
                    // An empty id field gives AccountId 0, and the first-positive-id fallback
                    // below never picks such an account.
                    if (info[0] == "")
                    {
                        account.AccountId = 0;
                    }
                    else
                    {
                        account.AccountId = long.Parse(info[0]);
                    }
                    // Both name and FirstName take field 3.
                    account.name = info[3];
                    account.parentId = info[2];
                    account.ClientId = long.Parse(info[1]);
                    account.FirstName = info[3];
                    account.SecondName = info[4];
                    account.ThirdName = info[5];
                    account.LastName = info[6];
                    // An entry with fewer than 18 fields, or a non-numeric id or type field,
                    // throws here or nearby, so the catch below runs and the account is not added.
                    account.ClientType = long.Parse(info[10]);
                    account.IsDemo = (info[14] == "1");
                    account.isLightOffice = (info[7] == "1");
                    account.Margin = 0;
                    account.Liquidated = false;
                    account.isLocked = (info[8] == "1");
                    account.AccountType = long.Parse(info[9]);
                    account.username = info[15];
                    account.ReadOnly = (info[17] == "1");
                    // Email is read only when the record has at least 23 fields.
                    if (info.Length > 22)
                    {
                        account.Email = info[22];
                    }
                    // Reached only when every field above parsed, so the buffer holds only
                    // complete accounts.
                    VertexAppManager.Instance.DataBuffer.AccountsBuffer.Add(account);
                }
                catch (Exception exc)
                {
                    // This message reads info[3], info[1] and info[9] again, each only when the
                    // entry has that field.
                    var exception = new Exception(exc.Message + "--Name:" + (info.Length > 3 ? info[3] : "") + "--AccountID:" + (info.Length > 1 ? info[1] : "") + "--AccountType:" + (info.Length > 9 ? info[9] : ""));
                    VertexAppManager.Instance.TrackError(exception);
                }
            }
            Account selectedAccount = null;
            string selectedAccountPref = App.ReadPreferences("AccountID");
            // When a preference is set but matches no buffered account, the login user's AccountID
            // is not tried and selection goes straight to the fallback.
            long? ID = string.IsNullOrEmpty(selectedAccountPref) ? (long?)null : Convert.ToInt64(selectedAccountPref);
            if (ID != null)
            {
                selectedAccount = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId == ID);
            }
            else if (VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID > 0)
            {
                selectedAccount = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId == VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
            }

            // Only this fallback writes the chosen account back into UserInfo and rewrites the
            // stored user list, so the saved user remembers this account.
            if (selectedAccount == null)                // if not found , select first acc
            {
                selectedAccount = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId > 0);
                if (selectedAccount != null)
                {
                    VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID = selectedAccount.AccountId;
                    VertexAppManager.Instance.LoginViewModel.UserInfo.IsDemo = selectedAccount.IsDemo;
                    VertexAppManager.Instance.LoginViewModel.UserInfo.IsReadOnly = selectedAccount.ReadOnly;
                    SetCurrentAccountName(selectedAccount.FirstName, selectedAccount.SecondName, selectedAccount.ThirdName, selectedAccount.LastName);
                    // DeleteAll followed by InsertAll replaces the whole UserInfo table with
                    // AllUsersInfoList.
                    VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                    VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList, typeof(UserInfo), true);
                    VertexAppManager.Instance.DBConn.db.Commit();
                }
            }

            VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = 0;

            if (selectedAccount != null)
            {
                VertexAppManager.Instance.DataBuffer.SelectedAccount = selectedAccount.AccountId;
                VertexAppManager.Instance.DataBuffer.SelectedClient = selectedAccount.ClientId;
                VertexAppManager.Instance.DataBuffer.CurrentAccount = selectedAccount;

                // The stored selection for the login client id is cleared before the new account
                // row is inserted and committed.
                VertexAppManager.Instance.DBConn.DeleteSelectedAccount(VertexAppManager.Instance.ClientService.LoginClientID.ToString());
                VertexAppManager.Instance.DBConn.db.Insert(selectedAccount);
                VertexAppManager.Instance.DBConn.db.Commit();

                VertexAppManager.Instance.CurrentUserData.AccountID = selectedAccount.AccountId;
                VertexAppManager.Instance.SelectedAccount = selectedAccount.AccountId;
                VertexAppManager.Instance.DataBuffer.AccountSummary.SelectedAccount = VertexAppManager.Instance.DataBuffer.CurrentAccount;
                VertexAppManager.Instance.ClientService.SelectedAccountID = selectedAccount.AccountId;
                VertexAppManager.Instance.ClientService.SelectedClientID = selectedAccount.ClientId;
                App.SaveInJournal($"Account {selectedAccount.username}: {selectedAccount.AccountId} is Selected Under {VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName} Server.");
                // PopAsync is started but not awaited, and only on a silent login with OTP
                // enabled.
                if (VertexAppManager.Instance.LoginViewModel.UserInfo.OTPEnabled && VertexAppManager.Instance.ClientService.isSilentLogin)
                    VertexAppManager.Instance.Navigation.PopAsync();

                // Called after every selected id above is set, so symbol loading runs for the new
                // account and client.
                VertexAppManager.Instance.ClientService.GetSymbols();

            }
            else
            {
                // These list and database edits are queued to the main thread and may run after
                // the logout and navigation below.
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    VertexAppManager.Instance.LoginViewModel.AllUsersInfoList.Remove(VertexAppManager.Instance.LoginViewModel.UserInfo);
                    VertexAppManager.Instance.LoginViewModel.ServerUsersInfoList.Remove(VertexAppManager.Instance.LoginViewModel.UserInfo);
                    VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
                    VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.LoginViewModel.AllUsersInfoList, typeof(UserInfo), true);
                    VertexAppManager.Instance.DBConn.db.Commit();
                });
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoAccToClient"), true);
                App.SaveInJournal($"This client does not have any account for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                UserDialogs.Instance.HideLoading();
                VertexAppManager.Instance.ClientService.Logout();
                App.NavigateToHomePage(false);
            }
        }

        /// <summary>
        /// FullName is the first name followed by each non-empty later part, joined by single
        /// spaces; for example "Ann", "", "B" and "Lee" give "Ann B Lee".
        /// </summary>
        void SetCurrentAccountName(string firstName, string secondName, string thirdName, string lastName)
        {
            VertexAppManager.Instance.LoginViewModel.UserInfo.FullName = firstName;
            if (!string.IsNullOrEmpty(secondName))
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += " " + secondName;
            if (!string.IsNullOrEmpty(thirdName))
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += " " + thirdName;
            if (!string.IsNullOrEmpty(lastName))
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += " " + lastName;
        }
        /// <summary>
        /// Returns null instead of a Task; the work is done by DoAction.
        /// </summary>
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
    }
}
