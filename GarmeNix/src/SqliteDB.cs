/*
 * Keeps the app's local data in one SQLite file through sqlite-net. The constructor opens a
 * connection for the creating thread and makes sure the symbol, recent-server, user, account,
 * journal and settings tables exist. Each query method then runs parameterised SQL on the calling
 * thread's own connection. Several methods also store their result in a public list property, so
 * that property holds whatever the most recent such call returned.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarmeNix.Responses;

namespace GarmeNix
{
    public class SqliteDB
    {
        /// <summary>
        /// The file sits in the user's Personal folder; the constructor checks this same path to
        /// decide which branch to take.
        /// </summary>
        private readonly string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "VertexTraderSettings21.db3");

        /// <summary>
        /// The calling thread's connection to the store. Server replies write it on the socket thread
        /// while the pages write it on the main thread; on one shared connection their transactions
        /// ended each other's (savePoint is not valid, cannot commit).
        /// </summary>
        public SQLiteConnection db { get => connections.Value; set => connections.Value = value; }

        /// <summary>
        /// The factory runs once per thread, on that thread's first read of db, so each thread gets
        /// its own open connection to the same file.
        /// </summary>
        private readonly ThreadLocal<SQLiteConnection> connections;

        /// <summary>
        /// These lists are replaced wholesale by the matching query methods and are not kept in
        /// sync with later writes.
        /// </summary>
        public List<SymbolDB> SymbolsList { get; private set; }
        public List<Account> AccountsList { get; private set; }
        public List<Server> RecentServers { get; private set; }
        public List<UserInfo> AllUsers { get; private set; }
        public List<Journal> JournalList { get; private set; }

        public SqliteDB()
        {
            // The second argument makes sqlite-net store DateTime values as ticks, which affects
            // how Journal.DateTime is saved and read back.
            connections = new ThreadLocal<SQLiteConnection>(() => new SQLiteConnection(dbPath, true));
            if (!File.Exists(dbPath))
            {
                // Assigning db fills the constructor thread's slot directly, so the factory is not
                // run for this thread.
                db = new SQLiteConnection(dbPath, true);
                db.CreateTable<SymbolDB>(CreateFlags.None);
                db.CreateTable<Server>(CreateFlags.None);
                db.CreateTable<UserInfo>(CreateFlags.None);
                db.CreateTable<Account>(CreateFlags.None);
                db.CreateTable<Journal>(CreateFlags.None);
                db.CreateTable<Settings>(CreateFlags.None);
            }
            else
            {
                // CreateTable creates a missing table and adds missing columns to an existing one,
                // so this branch also leaves every listed table present.
                db = new SQLiteConnection(dbPath, true);
                db.CreateTable<SymbolDB>(CreateFlags.None);
                db.CreateTable<Server>(CreateFlags.None);
                db.CreateTable<Account>(CreateFlags.None);
                db.CreateTable<UserInfo>(CreateFlags.None);
                db.CreateTable<Settings>(CreateFlags.None);
                db.CreateTable<Journal>(CreateFlags.None);
            }
        }

        /// <summary>
        /// SymbolName is the primary key, so each symbol name can have only one row.
        /// </summary>
        [Table("Symbols")]
        public class SymbolDB
        {
            [PrimaryKey]
            [Column("SymbolName")]
            public string SymbolName { get; set; }

            public bool IsVisible { get; set; }

            public bool IsFavorite { get; set; }

            public int Index { get; set; }

            public int FavIndex { get; set; }

            public int GroupingIndex { get; set; }

            public string Cart { get; set; }

            public long Id { get; set; }

            public long ParentId { get; set; }
        }

        /// <summary>
        /// ID is assigned by SQLite on insert; ServerName carries no uniqueness constraint.
        /// </summary>
        [Table("RecentServers")]
        public class Server
        {
            [PrimaryKey]
            [AutoIncrement]
            [Column("ID")]
            public int ID { get; set; }

            [Column("ServerName")]
            public string ServerName { get; set; }
        }

        [Table("AllServers")]
        public class FullServer
        {
            [PrimaryKey]
            [AutoIncrement]
            [Column("ID")]
            public string ServerName { get; set; }

            [Column("ServerData")]
            public string ServerData { get; set; }

            [Column("ServerSymbols")]
            public string ServerSymbols { get; set; }
        }

        /// <summary>
        /// Settings are name/value pairs keyed by Name; GetSetting reads one by name.
        /// </summary>
        [Table("Settings")]
        public class Settings
        {
            [PrimaryKey]
            [Column("Name")]
            public string Name { get; set; }

            [Column("Value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// ID auto-increments, so each new entry gets a higher ID than the ones before it.
        /// </summary>
        [Table("Journal")]
        public class Journal
        {
            [PrimaryKey]
            [AutoIncrement]
            [Column("ID")]
            public int ID { get; set; }

            [Column("DateTime")]
            public DateTime DateTime { get; set; }

            [Column("Information")]
            public string Information { get; set; }
        }

        /// <summary>
        /// Returns null when no row matches; SymbolsList then becomes an empty list.
        /// </summary>
        public SymbolDB SelectSymbol(string SymbolName)
        {
            SymbolsList = db.Query<SymbolDB>("select * from \"Symbols\" where \"SymbolName\" = ?", SymbolName);
            return SymbolsList.FirstOrDefault();
        }

        /// <summary>
        /// Unlike the other lookups, this one leaves no cached list behind.
        /// </summary>
        public Settings GetSetting(string SettingName)
        {
            return db.Query<Settings>("select * from \"Settings\" where \"Name\" = ?", SettingName).FirstOrDefault();
        }

        public List<SymbolDB> GetSymbols()
        {
            SymbolsList = db.Query<SymbolDB>("select * from \"Symbols\"");
            return SymbolsList;
        }

        /// <summary>
        /// Rows are matched on the LoginId column; null is returned when no row matches.
        /// </summary>
        public Account getSelectedAccount(string ClientID)
        {
            AccountsList = db.Query<Account>("select * from \"SelectedAccounts\" where \"LoginId\" = ?", ClientID);
            return AccountsList.FirstOrDefault();
        }

        public List<Account> getSelectedAccount()
        {
            AccountsList = db.Query<Account>("select * from SelectedAccounts");
            return AccountsList;
        }

        public Account DeleteSelectedAccount(string ClientID)
        {
            AccountsList = db.Query<Account>("DELETE from \"SelectedAccounts\" where \"LoginId\" = ?", ClientID);
            return AccountsList.FirstOrDefault();
        }

        public Account InsertSelectedAccount(string ClientID)
        {
            AccountsList = db.Query<Account>("DELETE from \"SelectedAccounts\" where \"ClientId\" = ?", ClientID);
            return AccountsList.FirstOrDefault();
        }

        /// <summary>
        /// The name match is exact, since = is used; null is returned when no row matches.
        /// </summary>
        public Server SelectRecentServers(string serverName)
        {
            RecentServers = db.Query<Server>("select * from \"RecentServers\" where \"ServerName\" = ?", serverName);
            return RecentServers.FirstOrDefault();
        }

        public List<Server> SelectRecentServers()
        {
            RecentServers = db.Query<Server>("select * from RecentServers");
            return RecentServers;
        }

        public List<UserInfo> SelectUsernames()
        {
            return db.Query<UserInfo>("select * from UsersInfoList");
        }

        /// <summary>
        /// Rows must match both the account and the company name of the app manager's selected
        /// server.
        /// </summary>
        public UserInfo SelectUsername(string accountId)
        {
            try

            {
                // If SelectedServer is null, the property access throws; the catch below swallows
                // it and the method returns null.
                AllUsers = db.Query<UserInfo>("select * from \"UsersInfoList\" where \"AccountID\" = ? and \"ServerName\" = ?", accountId, VertexAppManager.Instance.SelectedServer.CompanyName);
                return AllUsers.FirstOrDefault();
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
            }
            // Also reached when the query itself throws, so a null result cannot tell "no such
            // user" apart from a failure.
            return null;
        }

        public List<Journal> GetJournals()
        {
            // There is no ORDER BY, so entries come back in whatever order SQLite returns them,
            // not sorted by DateTime.
            JournalList = db.Query<Journal>("select * from Journal");
            return JournalList;
        }

    }
}
