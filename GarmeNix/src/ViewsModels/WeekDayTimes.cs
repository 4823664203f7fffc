/*
 * Pairs a weekday with a display string of times for binding. Times raises PropertyChanged through
 * its own SetProperty. DayOfWeek is a plain public field and raises nothing when it changes.
 */
using System;

using System.Collections.Generic;
using GarmeNix.Responses;
using Xamarin.Forms;
using System.ComponentModel;
using GarmeNix.ViewModels;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace GarmeNix.ViewsModels
{
	class WeekDayTimes : INotifyPropertyChanged,INotifyCollectionChanged
	{
		public DayOfWeek DayOfWeek;
		private string _Times;
		public string Times { get => this._Times; set => this.SetProperty<string>(ref this._Times, value, "Times", null); }

		#region INotifyPropertyChanged
		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			// An equal value returns false, so bound views are not notified of repeated
			// assignments.
			if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		/// <summary>
		/// CollectionChanged is raised only through this method, and only when something is
		/// subscribed.
		/// </summary>
		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
		{
			var eventHandler = this.CollectionChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, changeAction);
		}

		protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
		{
			PropertyChangedEventHandler eventHandler = this.PropertyChanged;
			if (eventHandler == null)
			{
				return;
			}

			eventHandler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
