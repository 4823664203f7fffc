/*
 * Holds the state of a change-password form and works out whether its submit control is enabled
 * from error flags on the old and new password fields. checkPW sets those flags and messages from
 * the three entries, and each flag setter recomputes isEnabled. ChangePWCommand sends the old and
 * new password to the client service, and BackCommand pops the current page. The localized
 * messages are read once, when the view model is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmHelpers.Commands;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using GarmeNix;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ViewsModels
{
    class ChangePWViewmodel : INotifyPropertyChanged
    {
        public bool _isEnabled = false;
        public bool _NewPWHasError;
        public string _NewPWError;
        public string _NewPW;
        private string NewPWSameOld = LocalizationResourceManager.Current.GetValue("NewPWSameOld");
        public string _ConfirmedNewPW;
        private string InsertOldPW = LocalizationResourceManager.Current.GetValue("InsertOldPW");
        private string PWNotMatch = LocalizationResourceManager.Current.GetValue("PWNotMatch");

        public ChangePWViewmodel()
        {
            // ExecuteBackButton takes the command parameter and ignores it.
            BackCommand = new Command(ExecuteBackButton);
        }
        void ExecuteBackButton(object obj)
        {
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
        }
        public ICommand ChangePWCommand
        {
            get
            {
                // Each read returns a new Command bound to ChangePW.
                return new Command(ChangePW);
            }
        }
        public ICommand BackCommand { get; }
        public bool isEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
        public bool NewPWHasError
        {
            get => _NewPWHasError;
            set
            {
                SetProperty(ref _NewPWHasError, value);
                // Runs even when SetProperty saw no change, so isEnabled is recomputed on every
                // assignment: enabled only when neither error flag is set.
                isEnabled = (OldPWHasError || NewPWHasError) ? false : true;
            }
        }
        public string NewPWError
        {
            get => _NewPWError;
            set => SetProperty(ref _NewPWError, value);
        }
        public string NewPW
        {
            get => _NewPW;
            set
            {
                SetProperty(ref _NewPW, value);
                // The three text setters only ever disable, and only on an exact empty string; a
                // null field leaves isEnabled as it was.
                if ((NewPW == "") || (OldPW == "") || (ConfirmedNewPW == ""))
                {
                    isEnabled = false;
                }
            }
        }
        /// <summary>
        /// Order matters: clearing the error flags can turn isEnabled on, and the empty-field check
        /// afterwards turns it off again. For old "a", new "b", confirm "b", the form stays
        /// enabled. If old is also "b", the NewPWSameOld error is set and it is disabled.
        /// </summary>
        public void checkPW()
        {
            if (OldPW == null)
            {
                OldPWError = InsertOldPW;
                OldPWHasError = true;
            }
            else if (OldPW == "") 
            {
                OldPWError = InsertOldPW;
                OldPWHasError = true;
            }
            else
            {
                OldPWHasError = false;
            }
            // A mismatch overwrites NewPWError even if a same-as-old message was shown before.
            if(NewPW != ConfirmedNewPW)
            {
                NewPWError = PWNotMatch;
                NewPWHasError = true;
            }
            else
            {
                NewPWHasError = false;
            }
            if ((string.IsNullOrEmpty(NewPW)) || (string.IsNullOrEmpty(OldPW)) || (string.IsNullOrEmpty(ConfirmedNewPW)))
            {
                isEnabled = false;
            }
            else if (OldPW == NewPW)
            {
                NewPWError = NewPWSameOld;
                NewPWHasError = true;
            }
        }
        public string ConfirmedNewPW
        {
            get => _ConfirmedNewPW;
            set
            {
                SetProperty(ref _ConfirmedNewPW, value);
                if ((NewPW == "") || (OldPW == "") || (ConfirmedNewPW == ""))
                {
                    isEnabled = false;
                }
            }
        }
        public string _OldPW;
        public string OldPW
        {
            get => _OldPW;
            set
            {
                SetProperty(ref _OldPW, value);
                if ((NewPW == "") || (OldPW == "") || (ConfirmedNewPW == ""))
                {
                    isEnabled = false;
                }
            }
        }
        string _OldPWError;
        bool _OldPWHasError;
        public string OldPWError
        {
            get => _OldPWError;
            set => SetProperty(ref _OldPWError, value);
        }
        public bool OldPWHasError
        {
            get => _OldPWHasError;
            set
            {
                SetProperty(ref _OldPWHasError, value);
                isEnabled = (OldPWHasError || NewPWHasError) ? false : true;
            }
        }

        /// <summary>
        /// Sends OldPW and NewPW as they stand; checkPW is not run here, so validation must happen
        /// before.
        /// </summary>
        void ChangePW()
        {
            VertexAppManager.Instance.ClientService.ChangePassword(OldPW, NewPW);
        }

        /// <summary>
        /// Skips storing the value and raising the event when the value is unchanged; otherwise it
        /// stores the value, runs onChanged and then raises PropertyChanged with the caller's
        /// property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
       [CallerMemberName] string propertyName = "",
       Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) { return false; }
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
