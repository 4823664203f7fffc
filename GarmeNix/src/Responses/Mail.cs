/*
 * Bindable model of one mailbox message for list and detail views. Plain properties carry the
 * sender, subject and timestamps. MailStatus switches the row's font, color and date prefix
 * between an opened and an unopened look on the main thread. MailContent holds the loaded body and
 * signals MailLoaded whenever it is assigned, and LoadMailDetails asks the client service for that
 * body by ID.
 */
using System;
using System.Collections.Generic;
using VFXConnections;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

using Application = Xamarin.Forms.Application;
using MvvmHelpers;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace GarmeNix.Responses
{
    public class Mail : INotifyPropertyChanged, INotifyCollectionChanged
    {
        public long ID { get; set; }

        public string Body { get; set; }

        public string SenderName { get; set; }

        private bool status;

        /// <summary>
        /// Built on each read from the localized Sender label, so it has no backing field and
        /// raises no change notification.
        /// </summary>
        public string FromSenderName
        {
            get
            {
                return LocalizationResourceManager.Current.GetValue("Sender") + ": " + SenderName;
            }
        }

        public string FullName { get; set; }

        public string Subject { get; set; }
        private string _MailDate;
        public string MailDate
        {
            get
            {
                return _MailDate;
            }
            set
            {
                SetProperty(ref _MailDate, value);
            }
        }
        public DateTime Time { get; set; }

        public bool MailStatus
        {
            get
            {
                return status;
            }
            // The appearance changes are queued on the main thread before SetProperty runs. From a
            // background thread, status and its notification can therefore update before the
            // queued changes. The queued work runs whether or not the value changed.
            set
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (value)
                    {
                        FontAttributes = FontAttributes.Bold;
                        FontColor = Color.Gray;
                        MailDate = "(opened) " + MailDate;

                        return;
                    }
                    FontAttributes = FontAttributes.Bold;
                    // Removes everything up to and including the first ') ', but only when that
                    // pair is not at index 0. Example: in '(opened) X' the ') ' is at index 7, so
                    // Substring(9) leaves 'X'.
                    if (MailDate.IndexOf(") ") > 0)
                    {
                        MailDate = MailDate.Substring(MailDate.IndexOf(") ") + 2);
                    }
                    // The unopened color comes from the app resource dictionary and depends on the
                    // theme. Both keys must exist and hold a Color, or this line throws.
                    if (AppInfo.RequestedTheme == AppTheme.Dark)
                    {
                        FontColor = (Color)Application.Current.Resources["DarkOnBackgroundColor"];
                    }
                    else
                    {
                        FontColor = (Color)Application.Current.Resources["LightOnBackgroundColor"];
                    }
                });

                SetProperty(ref status, value);
            }
        }

        private string mailcontent;

        public event EventHandler MailLoaded;
        

        public string MailContent
        {
            get
            {
                return mailcontent;
            }
            // MailLoaded fires after every assignment, even when SetProperty found the content
            // unchanged. Handlers receive a null sender and null arguments.
            set
            {
                
                SetProperty(ref mailcontent, value);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    
                    MailLoaded?.Invoke(null, null);
                });
            }
        }

        private string iconSource;

        public string IconSource
        {
            get
            {
                return iconSource;
            }
            set
            {
                SetProperty(ref iconSource, value);
            }
        }

        public int SenderType;

        private bool _CanReply;

        public bool CanReply
        {
            get { return _CanReply; }
            set
            {
                SetProperty(ref _CanReply, value );
            }
        }

        Color fontcolor;
        public Color FontColor
        {
            get
            {
                return fontcolor;
            }
            set
            {
                SetProperty(ref fontcolor, value);
            }
        }

        FontAttributes fontattributes;
        public FontAttributes FontAttributes
        {
            get
            {
                return fontattributes;
            }
            set
            {
                SetProperty(ref fontattributes, value);
            }
        }



        /// <summary>
        /// Sends the request with the ID as text and returns nothing; this method does not read the
        /// body.
        /// </summary>
        internal void LoadMailDetails()
        {
            VertexAppManager.Instance.ClientService.GetMailBody(ID.ToString());
        }

        /// <summary>
        /// InvariantCulture keeps the '/' and ':' in the format as literal slashes and colons
        /// instead of the device culture's separators.
        /// </summary>
        public string LongDisplayedTime{ get {
                return Time.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            } 
        }

        /// <summary>
        /// Same pattern as in FixedOrder: it returns false on an equal value, and otherwise stores
        /// the value, runs onChanged, raises PropertyChanged and returns true.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
