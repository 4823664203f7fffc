/*
 * Handles a server alert message in one of two shapes, chosen by the parameter count. A list with
 * more than one entry describes an alert. If that alert belongs to the selected account, it is
 * parsed and buffered, and the alerts page is refreshed if it exists. A single-entry list is the
 * reply to the user's own create request. In that case the loading dialog is hidden, the current
 * page is popped on the main thread, and a toast is chosen from the result code.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleNewAlert : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (ProcessParameters.Count > 1)
            {
                // Parameter 1 is the account ID, and alerts for any other account are dropped
                // without touching the buffer or the page.
                if (VertexAppManager.Instance.SelectedAccount == long.Parse(ProcessParameters[1]))
                {
                    Alert Alert = new Alert();
                    Alert.AlertId = long.Parse(ProcessParameters[2]);
                    Alert.SymbolID = ProcessParameters[3];
                    // The value is parsed with the invariant culture and float style, so "0.25" or
                    // "2.5E1" read the same on any device locale.
                    Alert.Value = decimal.Parse(ProcessParameters[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    Alert.Condition = int.Parse(ProcessParameters[4]);
                    // Alerts with a condition above 4 are not buffered, but the page below is
                    // still refreshed.
                    if (Alert.Condition <= 4)
                        VertexAppManager.Instance.DataBuffer.AlertsBuffers.Add(Alert);

                    if (VertexAppManager.Instance.AlertsPage != null)
                        VertexAppManager.Instance.AlertsPage.DataSource.Refresh();
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await VertexAppManager.Instance.Navigation.PopAsync();
                });
                // The result code is in parameter 0. A positive code shows the success toast. A
                // code of -1 shows the no-access toast with the flag set and writes a journal
                // entry. Any other code, such as 0, only closes the page.
                if (long.Parse(ProcessParameters[0]) > 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("AlertCreatedSuccessfully"));
                }
                else if (long.Parse(ProcessParameters[0]) == -1)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("CantAccess"), true);
                    App.SaveInJournal($"Cannot place or modify orders, please contact your administrator for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
            }
        }
    }
}
