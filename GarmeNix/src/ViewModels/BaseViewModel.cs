/*
 * Base class for the view models. Each subclass must implement OnCallBack. It supplies back
 * commands that pop the shared VertexAppManager navigation stack, normally or modally. IsLoading
 * also shows or hides the UserDialogs loading overlay. IsBusy, Title and SetProperty give
 * subclasses change notification through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GarmeNix.Views;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GarmeNix.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public abstract void OnCallBack();

        private bool _isLoading;
        /// <summary>
        /// A new Command is built on every read. BackAsync starts PopAsync without awaiting it, so
        /// the command returns before navigation finishes.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new Command(BackAsync);
            }
        }
        public ICommand BackModalCommand
        {
            get
            {
                return new Command(BackModelAsync);
            }
        }
        public void BackAsync()
        {
            VertexAppManager.Instance.Navigation.PopAsync();

        }
        public void BackModelAsync()
        {
            VertexAppManager.Instance.Navigation.PopModalAsync();
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // The overlay is shown or hidden before the equality check in SetProperty. Setting
                // the same value again still calls ShowLoading or HideLoading.
                if (value)
                    UserDialogs.Instance.ShowLoading("",  null);

                else
                    UserDialogs.Instance.HideLoading();

                SetProperty(ref _isLoading, value);

            }
        }
        private bool isBusy = false;
        string title = string.Empty;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// When the values are equal it returns false with no event. Otherwise it assigns, runs
        /// onChanged, and raises PropertyChanged, in that order.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied into a local so an unsubscribe after the null test cannot
            // cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
