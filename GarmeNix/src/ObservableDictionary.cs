/*
 * Wraps Dictionary so that data-bound views can see changes made through Add, Remove and Clear.
 * Each of these hides the base method with new, changes the contents, then raises PropertyChanged
 * for Count and Values and a CollectionChanged event carrying the item and its enumeration index.
 * Writes through the indexer, or calls made through a Dictionary or IDictionary reference, reach
 * the base methods and raise no events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GarmeNix
{
    public class ObservableDictionary<TKey, TValue> : 
    Dictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public new event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// If base.Add throws, as on a duplicate or null key, the empty catch swallows it, so
        /// nothing is added and no event is raised.
        /// </summary>
        public new void Add(TKey key, TValue value)
        {
            try
            {
                base.Add(key, value);

                TValue v;
                if (!TryGetValue(key, out v)) return;

                // Index is the key's position in enumeration order after insertion.
                var index = IndexOf(Keys, key);
                OnPropertyChanged("Count");
                OnPropertyChanged("Values");
                OnCollectionChanged(NotifyCollectionChangedAction.Add, value, index);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// If the key is missing, this returns with no change and no event, and unlike the base
        /// method it reports nothing to the caller.
        /// </summary>
        public new void Remove(TKey key)
        {
            TValue v;
            if (!TryGetValue(key, out v)) return;

            // The position is found while the key is still present. Events fire after
            // base.Remove, so handlers see the entry gone.
            var index = IndexOf(Keys, key);
            base.Remove(key);

            OnPropertyChanged("Count");
            OnPropertyChanged("Values");
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, v, index);
        }

        public new void Clear()
        {
            // Reset fires after the contents are cleared. No Count or Values change is raised
            // here.
            base.Clear();
            OnCollectionChanged(NotifyCollectionChangedAction.Reset, null);
        }
        /// <summary>
        /// These virtual hooks let a derived class intercept every event before any handler is
        /// called.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only Clear uses this overload, because a Reset event carries no index.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        /// <summary>
        /// Walks Keys in order, comparing with Object.Equals, and returns the zero-based position
        /// or -1 if the key is absent. For keys a, b, c and key c it returns 2, so the cost grows
        /// with Count.
        /// </summary>
        private int IndexOf(KeyCollection keys, TKey key)
        {
            var index = 0;
            foreach (var k in keys)
            {
                if (Object.Equals(k, key))
                    return index;
                index = index + 1;
            }
            return -1;
        }
    }
}
