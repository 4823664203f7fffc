/*
 * Handles an alert-hit message by looking up the alert by parameter 2. It then shows a localized
 * toast, writes a journal entry and records the hit time and price from parameters 3 and 6. Ids
 * with no matching alert are ignored.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleAlertHit : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var alert = VertexAppManager.Instance.DataBuffer.GetAlert(ProcessParameters[2]);
            if (alert != null)
            {

                // The toast and journal show parameter 4 as the hit value, while HitPrice is taken
                // from parameter 6.
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AlertOn") + alert.SymbolName + alert.ConditionDescription + LocalizationResourceManager.Current.GetValue("HitAt") + ProcessParameters[4], false);
                App.SaveInJournal($"Alert on {alert.SymbolName} ({alert.ConditionDescription}) has hit at {ProcessParameters[4]} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                alert.HitTime = ProcessParameters[3];
                alert.HitPrice = ProcessParameters[6];
            }
        }

        
    }
}
