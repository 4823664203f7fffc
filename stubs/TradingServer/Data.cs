// Stand-in for the broker's trading server: the shape of its data file (data.json beside the
// program). Users, clients, accounts with their deposit, symbols with their starting prices and
// terms, units, departments, news items, mails, delivery items and their providers, and the
// broker list. Orders, positions, history, alerts and summaries are not in the file; State makes
// them at run time.
using System.Collections.Generic;

namespace TradingServer
{
    /// <summary>
    /// The data file. Fields the file leaves out keep the defaults written here. The record types
    /// are nested so that they do not meet the app's own Account, Unit and Symbol types.
    /// </summary>
    public class Data
    {
        public double ServerGmt { get; set; }
        public double ClientGmt { get; set; }
        public int RequoteTimer { get; set; } = 10;
        public int ValidLotsLocation { get; set; } = 2;
        public bool NewsEnabled { get; set; } = true;
        public int TickMs { get; set; } = 1000;
        public int HandshakeMs { get; set; } = 4000;
        public int HistoryDays { get; set; } = 3;

        /// <summary>How long the card gateway keeps an order open for its payment before it fails.</summary>
        public int PaymentWindowMs { get; set; } = 5000;
        public List<Dictionary<string, object>> Brokers { get; set; } = new List<Dictionary<string, object>>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<Unit> Units { get; set; } = new List<Unit>();
        public List<Symbol> Symbols { get; set; } = new List<Symbol>();
        public List<Department> Departments { get; set; } = new List<Department>();
        public List<NewsItem> News { get; set; } = new List<NewsItem>();
        public List<MailItem> Mails { get; set; } = new List<MailItem>();
        public List<Provider> Providers { get; set; } = new List<Provider>();
        public List<DeliveryItem> DeliveryItems { get; set; } = new List<DeliveryItem>();

        /// <summary>
        /// A login. Username is compared upper-cased, the password as typed. Otp, when set, makes
        /// each login ask for a one-time code, which the server makes and prints (as a text
        /// message would carry it).
        /// </summary>
        public class User
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public long ClientId { get; set; }
            public bool TermsAccepted { get; set; } = true;
            public bool ReadOnly { get; set; }
            public bool Otp { get; set; }
        }

        public class Client
        {
            public long Id { get; set; }
            public long ParentId { get; set; }
            public string FirstName { get; set; } = "";
            public string SecondName { get; set; } = "";
            public string ThirdName { get; set; } = "";
            public string LastName { get; set; } = "";
            public long Type { get; set; } = 1;
            public string Email { get; set; } = "";
            public bool ReadOnly { get; set; }
        }

        public class Account
        {
            public long Id { get; set; }
            public long ClientId { get; set; }
            public long Type { get; set; } = 1;
            public bool IsDemo { get; set; }
            public bool Locked { get; set; }
            public bool ReadOnly { get; set; }
            public decimal Deposit { get; set; }
            public bool MarginAccount { get; set; } = true;
            public bool Hedging { get; set; } = true;
            public int CommissionType { get; set; } = 1;
        }

        public class Unit
        {
            public long Id { get; set; }
            public string Desc { get; set; } = "";
            public decimal Factor { get; set; } = 1;
        }

        /// <summary>
        /// A symbol and its terms. Step is the largest move of one tick; Fixed symbols never move
        /// (id 1 prices 1/1). Closed refuses trading and is sent as the symbol's closed flag.
        /// </summary>
        public class Symbol
        {
            public int Id { get; set; }
            public string Name { get; set; } = "";
            public string Description { get; set; } = "";
            public int Type { get; set; } = 1;
            public int PipLocation { get; set; } = -4;
            public int RefSymbol { get; set; } = 1;
            public decimal Bid { get; set; }
            public decimal Ask { get; set; }
            public decimal Factor { get; set; } = 1;
            public long UnitId { get; set; } = 1;
            public decimal MinAmount { get; set; } = 0.01m;
            public decimal MaxAmount { get; set; } = 100;
            public decimal InitialMargin { get; set; }
            public decimal Commission { get; set; }
            public decimal LimitOffset { get; set; }
            public decimal StopOffset { get; set; }
            public int TradingType { get; set; }
            public bool JustClose { get; set; }
            public bool IsDelivery { get; set; }
            public bool Closed { get; set; }
            public bool Fixed { get; set; }
            public bool Requotable { get; set; }
            public decimal Step { get; set; }
            public long TickPip { get; set; } = 1;
            public string WeeklyOpen { get; set; } = "00:00";
            public string WeeklyClose { get; set; } = "00:00";
            public string OpenDay { get; set; } = "0";
            public string CloseDay { get; set; } = "0";
            /// <summary>The group (a type-2 symbol) the symbol is listed under; 0 for none.</summary>
            public int Parent { get; set; }
            /// <summary>Up to three daily breaks, each a close and an open time ("HH:mm").</summary>
            public List<string> Breaks { get; set; } = new List<string>();
        }

        public class Department
        {
            public long Id { get; set; }
            public string Name { get; set; } = "";
            public bool IsBranch { get; set; }
        }

        /// <summary>
        /// A news item; Time is "yyyy-MM-dd HH:mm" in server time.
        /// </summary>
        public class NewsItem
        {
            public long Id { get; set; }
            public string Time { get; set; } = "";
            public string Title { get; set; } = "";
            public string Body { get; set; } = "";
        }

        /// <summary>
        /// A mail in a client's inbox at start: from a department (FromDepartment) or a user
        /// (FromUsername), to a username; Time is "yyyy-MM-dd HH:mm:ss" in server time.
        /// </summary>
        public class MailItem
        {
            public long FromDepartment { get; set; }
            public string FromUsername { get; set; } = "";
            public string To { get; set; } = "";
            public string Time { get; set; } = "";
            public string Subject { get; set; } = "";
            public string Body { get; set; } = "";
        }

        public class Provider
        {
            public long Id { get; set; }
            public string Name { get; set; } = "";
            public string Description { get; set; } = "";
            public string Email { get; set; } = "";
            public string Mobile { get; set; } = "";
            public string Address { get; set; } = "";
        }

        /// <summary>
        /// A deliverable item of a symbol: Weight is the amount of the symbol one piece takes.
        /// </summary>
        public class DeliveryItem
        {
            public long Id { get; set; }
            public int SymbolId { get; set; }
            public long ProviderId { get; set; }
            public string Name { get; set; } = "";
            public string Description { get; set; } = "";
            public string Image { get; set; } = "";
            public decimal Weight { get; set; } = 1;
            public decimal Markup { get; set; }
            public long Stock { get; set; } = 100;
        }
    }
}
