/*
 * Lists the shared alert buffer and routes the user's actions on it. The create command opens a
 * fresh AlertPage. Tapping an alert shows an action sheet: Edit opens an edit page, and Delete
 * sends a delete request through ClientService.
 */
using MvvmHelpers.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ViewsModels
{
    public class AlertsViewModel : BaseViewModel
    {
        private string result;

        private bool _isListEmpty;
        public bool IsListEmpty
        {
            get => _isListEmpty;
            set => SetProperty(ref _isListEmpty, value);
        }

        /// <summary>
        /// Exposes the manager's collection itself, so changes to the buffer appear in the list
        /// without copying.
        /// </summary>
        public ObservableCollection<Alert> Alerts => VertexAppManager.Instance.DataBuffer.AlertsBuffers;





        public ICommand CreateAlertCommand { get; }

        public AlertsViewModel()
        {
            this.CreateAlertCommand = new Command(this.ExecuteCreateAlert);
        }

        private async void ExecuteCreateAlert(object obj)
        {
            // A new page is built on every create and stored on the manager, replacing any earlier
            // one.
            VertexAppManager.Instance.AlertPage = new AlertPage();
            await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.AlertPage);
        }

        public ICommand AlertsTapCommand => new Command<Alert>(alert => AlertTapped(alert));

        public async void AlertTapped(Alert alert)
        {
            // Any exception from the dialog, navigation or service calls is absorbed by the empty
            // catch.
            try
            {
                // The choice is found by comparing the returned text with the localized Edit and
                // Delete labels; Cancel or dismissal matches neither and does nothing.
                result = await UserDialogs.Instance.ActionSheetAsync($"{alert.ConditionDescription}" + "(" + alert.SymbolName + ")", LocalizationResourceManager.Current.GetValue("Cancel"), null, null, LocalizationResourceManager.Current.GetValue("Edit"), LocalizationResourceManager.Current.GetValue("Delete"));

                #region Buttons
                if (result == LocalizationResourceManager.Current.GetValue("Edit"))
                {
                    if (VertexAppManager.Instance.ClientService is null)
                        return;

                    // The edit page is built once and kept on the manager; later taps reload it
                    // with FillData for the tapped alert before pushing it again.
                    if (VertexAppManager.Instance.EditAlertPage == null)
                    {
                        VertexAppManager.Instance.EditAlertPage = new EditAlertPage(alert);
                        await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.EditAlertPage);
                    }
                    else
                    {
                        VertexAppManager.Instance.EditAlertPage.alertsViewModel.FillData(alert);
                        await VertexAppManager.Instance.Navigation.PushAsync(VertexAppManager.Instance.EditAlertPage);
                    }
                    return;
                }

                if (result == LocalizationResourceManager.Current.GetValue("Delete"))
                {
                    if (VertexAppManager.Instance.ClientService is null)
                        return;

                    // Id, condition and type are passed as strings.
                    VertexAppManager.Instance.ClientService.DeleteAlert(alert.AlertId.ToString(), alert.Condition.ToString(), alert.Type.ToString());
                    return;
                }
                #endregion
            }
            catch
            {

            }
        }


        public override void OnCallBack()
        {
        }


    }
}
