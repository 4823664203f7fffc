/*
 * Holds the state for the pending-order update popup. It hands the wrapped PendingOrder to its
 * base class and exposes spacing and record-type values whose setters go through the base
 * SetProperty.
 */
using System.Collections.Generic;
using GarmeNix.Models;
using GarmeNix.Responses;
using GarmeNix.Statics;
using Xamarin.Forms;

namespace GarmeNix
{
    /// <summary>
    /// The view model for the Trade View
    /// </summary>
    public class TradeViewModel : BaseViewModel<PendingOrder>
    {
        #region Constructor

        /// <summary>
        /// The order is passed straight to the base class, and the layout starts with one done
        /// column and one canceled row.
        /// </summary>
        public TradeViewModel(PendingOrder tradeView) : base(tradeView)
        {
            //initial setup
            IfDoneColumns = 1;
            IfCanceledRows = 1;
        }

        #endregion

        #region Properties

        #region ExtraSpaceOnTop Property

        /// <summary>
        /// Starts as false, matching the default of the view's bindable property of the same name.
        /// </summary>
        private bool extraSpaceOnTop = false;
        /// <summary>
        /// Gets or sets the ExtraSpaceOnTop
        /// </summary>        
        public bool ExtraSpaceOnTop
        {
            get { return extraSpaceOnTop; }
            set { SetProperty(ref extraSpaceOnTop, value); }
        }

        #endregion ExtraSpaceOnTop Property

        #region TradeRecordTypes Property

        /// <summary>
        /// Starts as an empty list, so readers get a list rather than null until a new one is
        /// assigned.
        /// </summary>
        private List<TradeRecordType> tradeRecordTypes = new List<TradeRecordType>();
        /// <summary>
        /// Gets or sets the TradeRecordTypes
        /// </summary>        
        public List<TradeRecordType> TradeRecordTypes
        {
            get { return tradeRecordTypes; }
            set { SetProperty(ref tradeRecordTypes, value); }
        }

        #endregion TradeRecordTypes Property
        #endregion        
    }
}
