/*
 * Holds one drawer entry's image, name and badge text. Only Badge raises PropertyChanged when it
 * changes; Image and Name are plain auto-properties and notify nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace GarmeNix.ViewModels
{
    public class DrawerModel : INotifyPropertyChanged
    {
        string _Badge;

        public string Image { get; set; }
        public string Name { get; set; }

        public string Badge
        {
            get
            {
                return _Badge;
            }
            set
            {
                SetProperty(ref _Badge, value);
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// type's default comparer. Otherwise it stores the value, runs the optional onChanged
        /// callback, then raises PropertyChanged with the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(
            ref T backingStore, T value,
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
        #endregion
        #region INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            if (CollectionChanged == null)
                return;
            CollectionChanged.Invoke(this, changeAction);
        }
        #endregion

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler first keeps a subscriber that leaves between the check and the
            // call from causing a null invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
