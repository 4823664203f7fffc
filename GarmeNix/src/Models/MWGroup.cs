/*
 * Bindable model for a named group of MWSymbol entries, with ID, error and refreshing flags; each
 * setter raises PropertyChanged for its property. New groups start with an empty symbol list and
 * IsBusy set.
 */
using MvvmHelpers;
using GarmeNix.Responses;
using Xamarin.Forms;

namespace GarmeNix.Models
{
    public class MWGroup:BaseViewModel
    {
        private string _title;
        public string Title
        {
            // The title is upper-cased on every read, so it must be set before it is read: a null
            // backing field makes ToUpper throw.
            get { return _title.ToUpper(); }
            set
            {
                _title = value;
                OnPropertyChanged();
            }
        }
        private long _id;
        public long ID
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged();
            }
        }
        private bool _hasError;

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged();
            }
        }


        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        private ObservableRangeCollection<MWSymbol> _symbols;

        public ObservableRangeCollection<MWSymbol> Symbols
        {
            get { return _symbols; }
            set
            {
                _symbols = value;
                OnPropertyChanged();
            }
        }

        public MWGroup()
        {
              Symbols= new ObservableRangeCollection<MWSymbol>();
              // A new group starts in the busy state, which holds until some caller clears IsBusy.
              IsBusy = true;
        }
    }
}
