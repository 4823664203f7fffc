/*
 * Represents one news item whose details are filled in later. LoadNewsDetails asks the client
 * service for the item by its ID. Setting Details raises PropertyChanged when the text changes,
 * and it always queues NewsLoaded on the main thread.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Essentials;

namespace GarmeNix.Responses
{
    public class News : INotifyPropertyChanged, INotifyCollectionChanged
    {
        public long ID { get; set; }
        public DateTime Time { get; set; }
        public string DisplayedTime { get; set; }
        public string LongDisplayedTime
        {
            // Invariant culture keeps the slash and colon separators fixed whatever the device
            // locale, with a 24-hour clock.
            get { return Time.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture); }
        }
        public string Title { get; set; }

        private string details;
        public event EventHandler NewsLoaded;
        public string Details
        {
            get { return details; }
            set
            {
                SetProperty(ref details, value);
                // NewsLoaded is queued on every assignment, even when SetProperty found the same
                // value and raised nothing. Sender and args are both null, so handlers cannot rely
                // on either.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    NewsLoaded?.Invoke(null, null);
                });
                
            }
        }

        public News()
        {
        }

        //method to make call to client service for loading the news details
        public void LoadNewsDetails()
        {
            // The numeric ID is sent as its decimal string, and nothing is returned to the caller.
            VertexAppManager.Instance.ClientService.GetNews(ID.ToString());
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Uses the type's default equality: an equal value returns false and raises nothing.
        /// Otherwise it stores the value, runs onChanged, then raises PropertyChanged with the
        /// calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, 
           [System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "", 
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            if (onChanged != null)
                onChanged();

            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "")
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null reference.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
