/*
 * Holds the date range and options for a statement report. FDate defaults to a day before TDate,
 * Positions and History expose the shared statement buffers, and WithCanclledOrders is mirrored
 * into DataBuffer.ReportWithCancelledOrders. Property changes go through this class's own
 * SetProperty and PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
	public class StatementsViewModel : BaseViewModel
	{
		private string result;
		DateTime _FDate = DateTime.Now.AddDays(-1);
		DateTime _TDate;
		/// <summary>
		/// Taken from the shared buffer when the instance is created; assigning Positions later
		/// replaces only this view model's reference.
		/// </summary>
		ObservableCollection<OpenPosition> _Positions = VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer;
		bool _WithCanclledOrders;

		public DateTime FDate { get => this._FDate; set => this.SetProperty<DateTime>(ref this._FDate, value, "FDate", null); }
		public DateTime TDate { get => this._TDate; set => this.SetProperty<DateTime>(ref this._TDate, value, "TDate", null); }

		public StatementsViewModel()
		{
			// Both keep the current time of day, so the default range spans exactly 24 hours, e.g.
			// yesterday 14:30 to today 14:30.
			this.FDate = DateTime.Now.AddDays(-1);
			this.TDate = DateTime.Now;
		}



		public ObservableCollection<OpenPosition> Positions
		{
			get => this._Positions;
			set => this.SetProperty<ObservableCollection<OpenPosition>>(ref this._Positions, value, "Positions", null);
		}

		/// <summary>
		/// Read from DataBuffer on each access rather than stored.
		/// </summary>
		public ObservableCollection<AccountHistory> History => VertexAppManager.Instance.DataBuffer.StatementTransBuffer;
		public bool WithCanclledOrders
		{
			get => this._WithCanclledOrders;
			set
			{
				this.SetProperty<bool>(ref this._WithCanclledOrders, value, "WithCanclledOrders", null);
				// Written on every assignment, even when SetProperty found the value unchanged and
				// raised nothing.
				VertexAppManager.Instance.DataBuffer.ReportWithCancelledOrders = value;
			}
		}


		#region CallBack handling
		public override void OnCallBack()
		{
		}
		#endregion

		#region INotifyPropertyChanged
		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			// Equal values by the default comparer return false without raising PropertyChanged.
			if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event NotifyCollectionChangedEventHandler CollectionChanged;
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
