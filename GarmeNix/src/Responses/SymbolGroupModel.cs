/*
 * A bindable entry for a symbol group that holds a name, a numeric group ID and a selection flag.
 * Each setter goes through SetProperty, so bound views get PropertyChanged only when a value
 * really changes, named after the property through the caller-name attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GarmeNix.Responses
{
    public class SymbolGroupModel : INotifyPropertyChanged, INotifyCollectionChanged
    {
        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            // Setting the same selection state twice raises nothing, so toggling code needs a real
            // change to refresh the view.
            set { SetProperty(ref _isSelected, value); }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        long _groupID;
        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected bool SetProperty<T>(ref T backingStore, T value,
           [System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "",
            Action onChanged = null)
        {
            // Default equality compares strings by text, so assigning an equal Name or an
            // unchanged ID returns false without notifying.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            if (onChanged != null)
                onChanged();

            // Runs after onChanged, so a handler sees the new value already stored.
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "")
        {
            // The local copy guards against a handler being removed between the null check and the
            // invoke.
            var changed = PropertyChanged;
            if (changed == null) return;
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
