/*
 * Runs a three-minute countdown for a one-time-password screen. Counter is a DateTime whose minute
 * and second are the time left. A one-second System.Timers.Timer takes one second off on each
 * tick. At 00:00 it disables the submit button, enables resend and stops itself. ResendOTP asks
 * the client service for a new code and restarts the countdown. Property changes go through this
 * class's own SetProperty and PropertyChanged event.
 */
using Plugin.Fingerprint.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using GarmeNix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using System.Timers;

namespace GarmeNix.ViewsModels
{
	public class OTPViewModel : BaseViewModel, INotifyPropertyChanged
	{
		private string result;
		private string _seconds;
		private string _Minutes;
		private DateTime _Counter;
		private bool _ButtonEnabled;
		private bool _ResendEnabled;
		public string Seconds { get => this._seconds; set => this.SetProperty<string>(ref this._seconds, value, "Seconds", null); }
		public string Minutes { get => this._Minutes; set => this.SetProperty<string>(ref this._Minutes, value, "Minutes", null); }
		/// <summary>
		/// Each assignment also refreshes Minutes and Seconds as two-digit text; e.g. 00:02:05
		/// gives "02" and "05".
		/// </summary>
		public DateTime Counter
		{
			get => this._Counter;
			set
			{
				this.SetProperty(ref this._Counter, value, "Counter", null);
				this.Minutes = value.Minute .ToString("D2");
				this.Seconds = value.Second.ToString("D2");
			}
		}
		/// <summary>
		/// Ticks every 1000 ms; with no synchronizing object set, Elapsed runs on a thread-pool
		/// thread rather than the UI thread.
		/// </summary>
		private System.Timers.Timer aTimer = new System.Timers.Timer(1000);
		public OTPViewModel()
		{
			// Today's date at 00:03:00; only the minute and second parts are read afterwards.
			this.Counter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 3, 0);
			this.aTimer.Elapsed += new ElapsedEventHandler(this.ATimer_Elapsed);
			this.aTimer.Start();
		}

		private void ATimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			
			this.Counter = this.Counter.AddSeconds(-1);
			// The stop needs both parts at zero; e.g. 00:01:00 has second 0 but minute 1, so it
			// keeps counting.
			if (this.Counter.Minute == 0)
			{
				if (this.Counter.Second == 0) {
					this.ButtonEnabled = false;
					this.ResendEnabled = true;
					// Stops further ticks; the Start call in ResendOTP enables the timer again.
					this.aTimer.Enabled = false;
					return;
				}
				
			}
			// Every tick that does not reach zero keeps submit enabled and resend hidden.
			this.ButtonEnabled = true;
			this.ResendEnabled = false;
		}

		public ObservableCollection<OpenPosition> Positions => VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer;

		public bool ButtonEnabled { get => this._ButtonEnabled; set => this.SetProperty<bool>(ref this._ButtonEnabled, value, "ButtonEnabled", null); }
		public bool ResendEnabled { get => this._ResendEnabled; set => this.SetProperty<bool>(ref this._ResendEnabled, value, "ResendEnabled", null); }
		
		#region CallBack handling
		public override void OnCallBack()
		{
		}
		#endregion

		#region INotifyPropertyChanged
		/// <summary>
		/// Returns false and raises nothing when the value equals the stored one by the default
		/// comparer. Otherwise it stores the value, runs onChanged, then raises PropertyChanged.
		/// </summary>
		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		/// <summary>
		/// Raises the event only when there is at least one subscriber.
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

		public void ResendOTP() {
			VertexAppManager.Instance.ClientService.ResendOTP();
			this.Counter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 3, 0);
			// A new delegate for the same method and instance matches the existing one. Removing
			// it first leaves exactly one subscription after the add.
			this.aTimer.Elapsed -= new ElapsedEventHandler(this.ATimer_Elapsed);
			this.aTimer.Elapsed += new ElapsedEventHandler(this.ATimer_Elapsed);
			this.aTimer.Start();
		}
	}
}
