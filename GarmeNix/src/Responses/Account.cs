/*
 * Describes one account row saved in a local SQLite table and carries client details read from
 * elsewhere. The table key always comes from the logged-in client rather than from the object.
 * Changing MarginAccount stores the flag, raises a change notification, and then asks the shared
 * account summary to refresh itself.
 */
using System;
using System.Collections.Generic;
using SQLite;
using GarmeNix;
using System.Runtime.CompilerServices;

namespace GarmeNix.Responses
{
    /// <summary>
    /// Rows go into the SelectedAccounts table. LoginId is the primary key and always resolves to
    /// the current login, so every Account saved while one client is logged in shares one key, and
    /// SQLite keeps at most one row per login.
    /// </summary>
    [Table("SelectedAccounts")]
    public class Account
    {
        public enum CommCalTypeEnum
        {
            ON_OPEN_TYPE = 1,
            /// <summary>
            /// ON_CLOSE_TYPE takes the value 2 because it follows ON_OPEN_TYPE = 1.
            /// </summary>
            ON_CLOSE_TYPE
        }

        internal string name;
        internal string parentId;
        internal string username;
        private bool _MarginAccount;

        /// <summary>
        /// A new Account holds 0 here, which matches neither enum member until a value is assigned.
        /// </summary>
        public CommCalTypeEnum ComCalcType { get; set; }

        [Column("ClientId")]
        public long ClientId { get; set; }

        /// <summary>
        /// The key is read from the logged-in client on every access, not from a stored field, so
        /// it reflects whoever is logged in when the row is saved or loaded; the empty setter only
        /// lets SQLite map the column.
        /// </summary>
        [PrimaryKey]
        [Column("LoginId")]
        public string LoginId
        {
            get { return VertexAppManager.Instance.ClientService.LoginClientID.ToString(); }
            set { }
        }


        [Column("AccountId")]
        public long AccountId { get; set; }

        [Column("AccountType")]
        public long AccountType { get; set; }

        [Column("ReadOnly")]
        public bool ReadOnly { get; set; }

        [Column("DemoAccount")]
        public bool DemoAccount { get; set; }

        [Column("DontLiquidate")]
        public bool DontLiquidate { get; set; }

        [Column("LockLiquidate")]
        public bool LockLiquidate { get; set; }

        [Column("FirstName")]
        public string FirstName { get; set; }

        [Column("SecondName")]
        public string SecondName { get; set; }

        [Column("ThirdName")]
        public string ThirdName { get; set; }
        [Column("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// [Ignore] keeps this object-typed value out of the SQLite table.
        /// </summary>
        [Ignore]
        public object ClientParams { get; set; }

        [Column("ClientType")]
        public long ClientType { get; set; }
        [Column("IsDemo")]
        public bool IsDemo { get; set; }
        public bool isLightOffice { get; set; }
        public decimal Margin { get; set; }
        public string OpenDate { get; set; }
        public Boolean isLocked { get; set; }
        public Boolean Liquidated { get; set; }

        [Column("MarginAccount")]
        public bool MarginAccount
        {
            get { return _MarginAccount; }
            set
            {
                // When the value is unchanged, this returns before the summary refresh, so
                // re-assigning the same flag triggers no summary work.
                if (_MarginAccount == value)
                    return;

                // The value is stored and the notification is raised before the two summary calls,
                // so those calls run with the new flag already in place.
                SetProperty(ref _MarginAccount, value);
                VertexAppManager.Instance.DataBuffer.AccountSummary.OnSelectedAccountChanged(new EventArgs());
                VertexAppManager.Instance.DataBuffer.AccountSummary.SetValues();
            }
        }

        public bool EnableHedging { get; internal set; }
        public string Email { get; internal set; }

        /// <summary>
        /// The value is assigned and PropertyChanged is raised only when
        /// EqualityComparer&lt;T&gt;.Default finds the new value different. It returns true when a
        /// change was made. The property name comes from the caller unless one is passed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
