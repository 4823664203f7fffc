using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
    /// <summary>
    /// Binding context of the journal page: the journal lines written on one day, and the
    /// commands that step to the day before or after or pick a day.
    /// </summary>
    public class JournalViewModel : BaseViewModel
    {
        private ObservableCollection<SqliteDB.Journal> journalList = new ObservableCollection<SqliteDB.Journal>();
        private bool isListEmpty = true;
        private bool isRightButtonEnabled;

        /// <summary>
        /// The day whose lines are shown.
        /// </summary>
        public DateTime SelectedDate { get; private set; } = DateTime.Today;

        public JournalPage JournalPage { get; set; }

        public ObservableCollection<SqliteDB.Journal> JournalList
        {
            get { return journalList; }
            set { SetProperty(ref journalList, value); }
        }

        public bool IsListEmpty
        {
            get { return isListEmpty; }
            set { SetProperty(ref isListEmpty, value); }
        }

        /// <summary>
        /// False on today, since there is no later day to step to.
        /// </summary>
        public bool IsRightButtonEnabled
        {
            get { return isRightButtonEnabled; }
            set { SetProperty(ref isRightButtonEnabled, value); }
        }

        public ICommand SelectDatePickerCommand { get; }

        public ICommand LeftButtonCommand { get; }

        public ICommand RightButtonCommand { get; }

        public JournalViewModel()
        {
            SelectDatePickerCommand = new Command<DateTime>(date => ShowDay(date));
            LeftButtonCommand = new Command(() => ShowDay(SelectedDate.AddDays(-1)));
            RightButtonCommand = new Command(() => ShowDay(SelectedDate.AddDays(1)));
        }

        /// <summary>
        /// Goes back to today's lines.
        /// </summary>
        public void SetDefaultValue()
        {
            ShowDay(DateTime.Today);
        }

        /// <summary>
        /// Reloads the selected day's lines from the database. A journal line can be written from
        /// any thread, so the list is replaced on the main thread.
        /// </summary>
        public void RefreshData()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                JournalList = new ObservableCollection<SqliteDB.Journal>(VertexAppManager.Instance.DBConn.GetJournals().Where(x => x.DateTime.Date == SelectedDate));
                IsListEmpty = JournalList.Count == 0;
            });
        }

        private void ShowDay(DateTime date)
        {
            SelectedDate = date.Date;
            IsRightButtonEnabled = SelectedDate < DateTime.Today;
            if (JournalPage != null && JournalPage.DatePicker.Date != SelectedDate)
            {
                JournalPage.DatePicker.Date = SelectedDate;
            }
            RefreshData();
        }

        public override void OnCallBack()
        {
        }
    }
}
