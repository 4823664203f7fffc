/*
 * Menu entry model whose Badge and Visible setters notify bound views through SetProperty, which
 * raises PropertyChanged only when a value actually changes; Name, Image and Index are plain
 * properties that raise no notification.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;

namespace GarmeNix
{
    public class FlyoutPage1FlyoutMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Items start visible until Visible is set to false.
        /// </summary>
        private bool _Visible = true;

        public string Name { get; set; }
        public string Image { get; set; }
        public int Index { get; set; }

        string _badge;
        public string Badge
        {
            get => _badge;
            set => this.SetProperty(ref _badge, value);
        }

        public bool Visible
        {
            get => _Visible;
            set => this.SetProperty(ref _Visible, value);
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Setting Badge to the string it already holds returns false and raises no event.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // The optional callback runs before PropertyChanged fires, so listeners see its
            // effects.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
