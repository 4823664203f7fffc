/*
 * Runs one client's TCP session with the trading server. It builds a table that maps each wire
 * token to a reply handler type, authenticates once the socket connects, and turns UI actions into
 * parameter lists sent as ClientRequest objects. Only one request is outstanding at a time:
 * SendToServer sends at once when idle and otherwise queues, and each completed reply sends the
 * next queued request. Incoming bytes are joined into rows in OnReceived, GenerateServerMessage
 * picks out the token before TKN_END, and ReceiveFromServer collects a counted table, answers the
 * current request, follows routing, or handles a server push unless IsBusy is set. Account
 * selection, logout and reconnects after socket errors reset the shared state these paths rely on.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using GarmeNix.Responses;
using GarmeNix.ServerMessages;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using VFXConnections;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.CommunityToolkit.Helpers;

using System.Security.Cryptography.X509Certificates;

using System.Collections.Concurrent;
using RestSharp;
using GarmeNix.Models;

using System.Net.Http;

using System.Threading;
using System.Collections;

namespace GarmeNix
{
    public class ClientSession : TcpClient
    {        
        /// <summary>
        /// Wire separators and markers. GetParametersString skips ParamSep with a fixed offset of
        /// 3, so ParamSep must stay three characters long.
        /// </summary>
        public const string PARAMETER_DEFAULT = "1&NS&I";
        public const string SID_END = "&h,";
        public const string CELL_END = "R,0";
        public const string INVALID_PARAMETER = "X$#INVALID";
        /// <summary>
        /// ReceiveFromServer and BuildProcessDescription split parameter text on this separator,
        /// and GetParametersString starts the parameter text just after its first occurrence. A
        /// parameter value that itself contains this text would therefore arrive as two fields.
        /// </summary>
        public const string ParamSep = "G)_";
        /// <summary>
        /// Row terminator. OnReceived holds back any chunk that does not end with it and splits
        /// completed text on it, and GetParametersString cuts the parameters at its first
        /// occurrence.
        /// </summary>
        public const string m_SROWEND = "+3!";
        /// <summary>
        /// Marks the end of the token key at the start of every row. GenerateServerMessage drops
        /// any row that lacks it.
        /// </summary>
        public const string TKN_END = "s?<";
        /// <summary>
        /// Set by RESULT_COUNT_TOKEN. While it is true, RESULT_TOKEN rows are collected into
        /// ResultList instead of being handled one by one.
        /// </summary>
        public bool ReceiveTableMode;
        public bool RequestAllData;
        public bool WaitForSwitchUser;
        /// <summary>
        /// Session ID passed to every ClientRequest built in this class, except the login request,
        /// which passes 0 instead.
        /// </summary>
        public long SID;
        /// <summary>
        /// ResultCount keeps the announced row total. WaitingResultCount counts down as rows
        /// arrive, and the table is dispatched when it reaches zero.
        /// </summary>
        public long ResultCount;
        public long WaitingResultCount;
        /// <summary>
        /// Requests that arrived while another request was awaiting its reply. The parameterless
        /// SendToServer drains it one item per reply.
        /// </summary>
        public Queue<ClientRequest> Queue { get; set; } = new Queue<ClientRequest>();
        /// <summary>
        /// ID of the logged-in client. Mail, accounts, clients, departments, OTP, password and
        /// terms requests send it, and order requests send it as well as the selected client.
        /// Logout sets it to -1.
        /// </summary>
        public long LoginClientID;
        /// <summary>
        /// Set by SelectAccount. A value of 0 means no account is selected: GetOpenPositions sends
        /// nothing and GetAccountHistory shows an empty list. Logout sets it back to 0.
        /// </summary>
        public long SelectedAccountID;
        /// <summary>
        /// Copied from the chosen account's ClientId in SelectAccount, and sent first by most
        /// per-account requests. Logout sets it to -1.
        /// </summary>
        public long SelectedClientID;
        /// <summary>
        /// Taken from the constructor argument. ChangeLogin sets it to true for every reconnect it
        /// starts.
        /// </summary>
        public bool isSilentLogin { get; set; }
        /// <summary>
        /// Cleared by OnDisconnected and Logout. While it is false, SendToServer refuses every
        /// token except LOGIN_TOKEN, and SelectAccount, RefreshIsUsed and the chart and history
        /// methods take their offline paths.
        /// </summary>
        public bool IsConnectedToServer { get; set; }
        /// <summary>
        /// True from a successful send until the matching result, no-rows or table-complete message
        /// arrives. It is what serialises requests.
        /// </summary>
        public bool IsWaiting { get; set; }
        public int Port { get; set; }
        public int HandShakeTaskDelay { get; set; }
        /// <summary>
        /// Server address. ChangeLogin passes it to IPAddress.Parse to build the new Endpoint, so
        /// there it must be a literal IP address.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Stored upper-cased. It is the first login parameter and is also sent as the sender in
        /// both mail methods.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Sent as the fifth login parameter, after WLID.
        /// </summary>
        public string FCMToken { get; set; }
        /// <summary>
        /// Sent as the second login parameter. BuildProcessDescription leaves out index 1 of a
        /// login request, which is where this value sits.
        /// </summary>
        public string Password { get; set; }
        public bool IsHiddenLogin { get; set; }

        /// <summary>
        /// Set to "CLIENT" by the constructor. The request methods here write the literal "CLIENT"
        /// and do not read this property.
        /// </summary>
        public string UserType { get; set; }
        
        /// <summary>
        /// Fourth login parameter. ChangeLogin replaces it with the WLID of the server it switches
        /// to.
        /// </summary>
        public string WLID { get; set; }

        /// <summary>
        /// Rows of the table reply currently being received. It is cleared on each
        /// RESULT_COUNT_TOKEN and NO_ROWS_TOKEN.
        /// </summary>
        public List<string> ResultList = new List<string>();

        /// <summary>
        /// Maps the literal wire token to its descriptor. GenerateServerMessage looks up the exact
        /// text before TKN_END here, so a key must match the server byte for byte. The response
        /// type given to each entry is created with Activator.CreateInstance, so it needs a public
        /// parameterless constructor and must derive from ServerResult.
        /// </summary>
        public ConcurrentDictionary<string, VFXToken> LocalTokensDictionary { get; set; }

        /// <summary>
        /// The request whose reply is awaited or was last answered. ReceiveFromServer builds the
        /// reply handler from this request's token ResponseType and calls back its ViewModel. It
        /// stays set after the reply, and only Logout sets it to null.
        /// </summary>
        public ClientRequest CurrentClientRequest { get; private set; }

        /// <summary>
        /// The login view model passed to the constructor. SelectAccount saves its AllUsersInfoList
        /// to the database.
        /// </summary>
        public GarmeNix.ViewModels.LoginViewModel LoginViewModel { get; private set; }

        /// <summary>
        /// Set by OnReceived, through the app-wide ClientService, each time data arrives.
        /// </summary>
        public DateTime ServerTime { get; internal set; }

        /// <summary>
        /// ChangeLogin sets this to true, through the app-wide ClientService, before it reconnects.
        /// </summary>
        public bool IsLogining { get; internal set; }
        public bool AccountSwitched { get; set; }
        /// <summary>
        /// Starts true so that unsolicited server pushes are ignored until something clears it.
        /// ReceiveFromServer drops every token except result, count, no-rows and routing while this
        /// is set.
        /// </summary>
        public bool IsBusy = true;

        /// <summary>
        /// Holds a partial row when a socket read ends mid-row. It is emptied once a read ends on
        /// m_SROWEND, and Logout also empties it.
        /// </summary>
        private string vBuffer = "";

        public CancellationTokenSource TimeOutCancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Builds the token table, stores the credentials and starts connecting. The username is
        /// upper-cased here and in ChangeLogin, so the server always receives it upper-case.
        /// </summary>
        public ClientSession(string address, int port, string username, string password, string WlId, GarmeNix.ViewModels.LoginViewModel loginviewmodel, string fcmtoken, bool _isSilentLogin) : base(address, port)
        {
            // The dictionary is filled before ConnectAsync is called, so every reply can be looked
            // up from the first byte received. TryAdd ignores a duplicate key, so if a key is
            // repeated the first entry wins.
            LocalTokensDictionary = new ConcurrentDictionary<string, VFXToken>();
            // Each VFXToken receives its enum ID, the same wire key again, a text description, an
            // integer, and the response type that ReceiveFromServer creates with
            // Activator.CreateInstance. The login reply is handled by HandleLoginRequest because
            // SendAuthentication makes the login request the current request.
            LocalTokensDictionary.TryAdd("&&fBI++0%_OR4JbcDpb(X_.FD9", new VFXToken(TokensEnum.LOGIN_TOKEN, "&&fBI++0%_OR4JbcDpb(X_.FD9", "New Login", 3, typeof(HandleLoginRequest)));
            LocalTokensDictionary.TryAdd("S?OFS%Q3usxjEgx70^Z>]**:DR", new VFXToken(TokensEnum.NEW_ORDER_TOKEN, "S?OFS%Q3usxjEgx70^Z>]**:DR", "New market order", 11, typeof(HandleNewMarketRequest)));
            LocalTokensDictionary.TryAdd("9E?vNTI#B-Z.2B)W^GF>^3$n$I", new VFXToken(TokensEnum.NEW_LIMIT_ORDER_TOKEN, "9E?vNTI#B-Z.2B)W^GF>^3$n$I", "New limit/stop order", 15, typeof(HandleNewLimitRequest)));
            LocalTokensDictionary.TryAdd(".YVlA%M%AH;v^ZWO#`<w:A=@5U", new VFXToken(TokensEnum.NEW_SL_TP_TOKEN, ".YVlA%M%AH;v^ZWO#`<w:A=@5U", "New SL/TP order", 13, typeof(HandleNewSLTPRequest)));
            // RESULT_TOKEN, NO_ROWS_TOKEN and RESULT_COUNT_TOKEN are handled inside
            // ReceiveFromServer. A reply is given to the current request's response type, so the
            // HandleDummyRequest type listed here is never what answers a request.
            LocalTokensDictionary.TryAdd("m\\(;OX^:;E?YZCJ<csR,7nZ?C?", new VFXToken(TokensEnum.RESULT_TOKEN, "m\\(;OX^:;E?YZCJ<csR,7nZ?C?", "Result", 0, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("DaCGK3.kCB33ts':!0eAa@!F2v", new VFXToken(TokensEnum.NO_ROWS_TOKEN, "DaCGK3.kCB33ts':!0eAa@!F2v", "No results", 0, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("<S5m<@g\\WMEo!N.X1a[51h.Hm*", new VFXToken(TokensEnum.SESSION_LOGGED_ON_TOKEN, "<S5m<@g\\WMEo!N.X1a[51h.Hm*", "New session", 12, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("N=f-OxrVgBBYfH?HCg&3ZW''`c", new VFXToken(TokensEnum.SESSION_LOGGED_OFF_TOKEN, "N=f-OxrVgBBYfH?HCg&3ZW''`c", "Remove session", 6, typeof(HandleDisconnected)));
            // Disconnect and other unsolicited tokens reach the last branch of ReceiveFromServer.
            // That branch builds the type listed in this entry and drops the message entirely
            // while IsBusy is true.
            LocalTokensDictionary.TryAdd("I@?`9P1Eonfmpr]Cxq-ro!i>RT", new VFXToken(TokensEnum.DISCONNECT_TOKEN, "I@?`9P1Eonfmpr]Cxq-ro!i>RT", "Disconnect", 0, typeof(ServerMessages.DisconnectSessionResponse)));
            LocalTokensDictionary.TryAdd("Kf^ADW]7Dgh*ECLw6_;K4X1'v)", new VFXToken(TokensEnum.SUMMARIES_CHANGED_TOKEN, "Kf^ADW]7Dgh*ECLw6_;K4X1'v)", "Summaries is changed", 0, typeof(ServerMessages.HandleSummaryChanged)));
            // Sent by getAccounts. The reply is handled by a new HandleAccountsRequest, created
            // because this is the token of the current request.
            LocalTokensDictionary.TryAdd("Zp5tkGLdjB2=E.W)3]M1xJ!F:c", new VFXToken(TokensEnum.GET_ACCOUNTS_TOKEN, "Zp5tkGLdjB2=E.W)3]M1xJ!F:c", "Requesting accounts info", 1, typeof(HandleAccountsRequest)));
            LocalTokensDictionary.TryAdd(".su6s+wXUps6l'2c6BCO8T3'o*", new VFXToken(TokensEnum.GET_ALL_SYMBOLS_TOKEN, ".su6s+wXUps6l'2c6BCO8T3'o*", "Requesting symbols info", 3, typeof(HandleSymbolsRequest)));
            LocalTokensDictionary.TryAdd(".su6ssu6sps6l'2c6BCsu6s3'o*", new VFXToken(TokensEnum.REFRESH_IS_USED_TOKEN, ".su6s+wXUps6l'2c6BCO8T3'o*", "Requesting symbols info", 3, typeof(HandleRefreshIsUsedRequest)));            
            LocalTokensDictionary.TryAdd("Iq],%4_m\\?57omJ+VUe:=xO=L:", new VFXToken(TokensEnum.GET_FLOATING_STATUS_TOKEN, "Iq],%4_m\\?57omJ+VUe:=xO=L:", "Requesting floating status", 5, typeof(HandleDummyRequest)));
            // The count token only switches ReceiveFromServer into table mode and sets the row
            // counters, so its listed type is not used for dispatch.
            LocalTokensDictionary.TryAdd("LYa6T>1wvWP.At0T@HUj9m(Bjn", new VFXToken(TokensEnum.RESULT_COUNT_TOKEN, "LYa6T>1wvWP.At0T@HUj9m(Bjn", "COUNT", 0, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("oV!Xw/&H`T*\\0!c9$XH\\Xl*!$Z", new VFXToken(TokensEnum.GET_TRANS_LOG_TOKEN, "oV!Xw/&H`T*\\0!c9$XH\\Xl*!$Z", "Requesting transactions log", 1, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd(",naEvRY^mk.E84Sc\\u\\c#*mJ4d", new VFXToken(TokensEnum.TRANS_LOG_TOKEN, ",naEvRY^mk.E84Sc\\u\\c#*mJ4d", "New transaction log", 0, typeof(HandleDummyRequest)));
            // GetOpenPositions sends this token. NEW_OPEN_POSITION_TOKEN below is listed with the
            // same handler type.
            LocalTokensDictionary.TryAdd("wg^Ea9@GtxY?*A'GuPLv4=C9M-", new VFXToken(TokensEnum.GETOPENPOS_TOKEN, "wg^Ea9@GtxY?*A'GuPLv4=C9M-", "Requesting open trades", 2, typeof(HandlePositionsRequest)));
            // Both CloseOrder and CloseSelectedOrders send this token, so single and bulk closes
            // are answered by the same handler type.
            LocalTokensDictionary.TryAdd("$Zp>+Fd@EbG`M09(w9W;l=f0;'", new VFXToken(TokensEnum.CLOSE_POS_ORDER_TOKEN, "$Zp>+Fd@EbG`M09(w9W;l=f0;'", "Close market order", 14, typeof(HandleClosePositionRefliction)));
            LocalTokensDictionary.TryAdd("$P#)r2=SZrbek(4caQ1sEi6E;E", new VFXToken(TokensEnum.NEW_OPEN_POSITION_TOKEN, "$P#)r2=SZrbek(4caQ1sEi6E;E", "New open position", 12, typeof(HandlePositionsRequest)));
            // Sent by StartSendPrices with no parameters.
            LocalTokensDictionary.TryAdd("ClTrN>m770?!bj9^DhbG'E>_<g", new VFXToken(TokensEnum.START_MARKET_TOKEN, "ClTrN>m770?!bj9^DhbG'E>_<g", "Begin sending prices", 0, typeof(HandleDummyRequest)));
            // Market data arrives as a server push through the last branch of ReceiveFromServer,
            // so prices are dropped while IsBusy is true.
            LocalTokensDictionary.TryAdd("G7;Rh@QGU'C/pot[&X?r3_mA([", new VFXToken(TokensEnum.MARKET_DATA_TOKEN, "G7;Rh@QGU'C/pot[&X?r3_mA([", "Market Data", 1, typeof(MarketDataReflection)));
            LocalTokensDictionary.TryAdd("I\\],%L_m\\?57omJLVUe:=HO=L:", new VFXToken(TokensEnum.GET_CLIENTS_TOKEN, "I\\],%L_m\\?57omJLVUe:=HO=L:", "Requesting clients", 1, typeof(HandleClientsRequest)));            
            // Requested by GetPrivs with the selected client and the literal "CLIENT".
            LocalTokensDictionary.TryAdd("PtY[gj(mU.h$Bel31iEl*2h,pC", new VFXToken(TokensEnum.GET_PRIVS_TOKEN, "PtY[gj(mU.h$Bel31iEl*2h,pC", "Requesting privileges", 2, typeof(GetPrivsResponse)));
            // Requested by GetComplementData, which SelectAccount queues after RefreshIsUsed.
            LocalTokensDictionary.TryAdd(".YVlA%M%AH;vAZWO#`<w:A=@5U", new VFXToken(TokensEnum.GET_ACCOUNT_COMPLEMENT_DATA_TOKEN, ".YVlA%M%AH;vAZWO#`<w:A=@5U", "Requesting Account Remaining Data", 2, typeof(ServerMessages.HandleGetComplementData)));
            LocalTokensDictionary.TryAdd("DSdTZhEg`^a1e'6ti415r77_[e", new VFXToken(TokensEnum.GET_PENDING_ORDERS_TOKEN, "DSdTZhEg`^a1e'6ti415r77_[e", "Requesting Pending Orders", 2, typeof(HandleOrdersRequest)));
            LocalTokensDictionary.TryAdd("FUB&*--c8-$]kNgwO&X=9]DB3n", new VFXToken(TokensEnum.GET_ACCOUNT_HISTORY_TOKEN, "FUB&*--c8-$]kNgwO&X=9]DB3n", "Requesting Account History", 6, typeof(ServerMessages.HandleAccountHisotry)));
            LocalTokensDictionary.TryAdd("FUB&*--c-$]dsadsasdajjhB3n", new VFXToken(TokensEnum.GET_ACCOUNT_ANALYTICS_HISTORY_TOKEN, "FUB&*--c8-$]kNgwO&X=9]DB3n", "Requesting Account History", 6, typeof(ServerMessages.HandleAccountAnalytics)));

            LocalTokensDictionary.TryAdd("Q_g_\\0*teVf50p_9e,6=s#^dMh", new VFXToken(TokensEnum.NEW_PENDING_ORDER_TOKEN, "Q_g_\\0*teVf50p_9e,6=s#^dMh", "New Pending Order", 14, typeof(HandleNewOrderRequest)));
            // Sent by GetAccountSummary. The summary-changed token above is listed with the same
            // handler type, so requested and pushed summaries are handled by the same class.
            LocalTokensDictionary.TryAdd("Ei0*!.B1wmTa-7#ief>H3gR23A", new VFXToken(TokensEnum.GET_SUMMARIES_TOKEN, "Ei0*!.B1wmTa-7#ief>H3gR23A", "Get Account Summary", 2, typeof(HandleSummaryChanged)));
            LocalTokensDictionary.TryAdd("'!!wS'4::Uq_b:uLrKC>5;vc^v", new VFXToken(TokensEnum.GET_UNITS_TOKEN, "'!!wS'4::Uq_b:uLrKC>5;vc^v", "Requesting units", 0, typeof(HandleUnitsRequest)));
            LocalTokensDictionary.TryAdd("+Cgi15@/D,@F)mqRI[%n]j?o2k", new VFXToken(TokensEnum.DELETE_PENDING_ORDER_TOKEN, "+Cgi15@/D,@F)mqRI[%n]j?o2k", "Delete pending order", 15, typeof(HandleDeletePendingOrderResponse)));
            LocalTokensDictionary.TryAdd("AJ'5#8aOi&^]2JejoH7?dl0E<@", new VFXToken(TokensEnum.UPDATE_SL_TP_ORDER_TOKEN, "AJ'5#8aOi&^]2JejoH7?dl0E<@", "Update SL/TP order", 13, typeof(HandleUpdateSLTPOrderResponse)));
            LocalTokensDictionary.TryAdd("wcTV8Mfl)PE'H^LDtwUOW(19).", new VFXToken(TokensEnum.ACCEPT_ORDER_TOKEN, "wcTV8Mfl)PE'H^LDtwUOW(19).", "Client accepted order", 5, typeof(HandleAcceptOrderResult)));
            LocalTokensDictionary.TryAdd("EQRe$D&<VNU>qdSFa/&6ct?]f$", new VFXToken(TokensEnum.REJECT_ORDER_TOKEN, "EQRe$D&<VNU>qdSFa/&6ct?]f$", "Client rejected order", 3, typeof(HandleRejectOrder)));
            
            LocalTokensDictionary.TryAdd("fK3UptZ?[u!t':Th$%R<EMaH='", new VFXToken(TokensEnum.TIMER_EXPIRED_TOKEN, "fK3UptZ?[u!t':Th$%R<EMaH='", "Order expired", 3, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("aHU#=,=cXuiQV1p=Ued_]c7QMR", new VFXToken(TokensEnum.GET_ONE_POS_TOKEN, "aHU#=,=cXuiQV1p=Ued_]c7QMR", "Requesting position info", 2, typeof(HandleDummyRequest)));
            LocalTokensDictionary.TryAdd("aci3JmiEI?shPPX(77&9u=Y@A=", new VFXToken(TokensEnum.UPDATE_LIMIT_ORDER_TOKEN, "aci3JmiEI?shPPX(77&9u=Y@A=", "Update limit/stop order", 15, typeof(HandleUpdateLimitRequest)));
            LocalTokensDictionary.TryAdd("23FW6]TV'$.6DT:jpOC!7/Yw<6", new VFXToken(TokensEnum.DELETE_LIMIT_ORDER_TOKEN, "23FW6]TV'$.6DT:jpOC!7/Yw<6", "Delete limit/stop order", 7, typeof(HandleDeleteLimitOrderRequest)));
            LocalTokensDictionary.TryAdd("n,SVV^k)Ci8\\CjGj4ap4wumOZI", new VFXToken(TokensEnum.GET_SL_TP_TOKEN, "n,SVV^k)Ci8\\CjGj4ap4wumOZI", "Requesting SL/TP order", 3, typeof(HandleSLTPRequest)));
            LocalTokensDictionary.TryAdd("&E+-<xV9EJ&IGt90M?NC7&YAQn", new VFXToken(TokensEnum.DELETE_SL_TP_ORDER_TOKEN, "&E+-<xV9EJ&IGt90M?NC7&YAQn", "Delete SL/TP order", 7, typeof(HandleDeleteSLTPOrderRequest)));
            LocalTokensDictionary.TryAdd("1g?!iut6;5>cwhu2v`io:38(@?", new VFXToken(TokensEnum.DELETE_OPEN_POSITION_TOKEN, "1g?!iut6;5>cwhu2v`io:38(@?", "Delete open position", 3, typeof(ServerMessages.HandleDeleteOpenPosition)));

            LocalTokensDictionary.TryAdd("7D<CpTTC_v6/C4r-_i]H=ZISi`", new VFXToken(TokensEnum.UPDATE_OPEN_POSITION_TOKEN, "7D<CpTTC_v6/C4r-_i]H=ZISi`", "Update open position", 3, typeof(HandleUpdatePosition)));
            LocalTokensDictionary.TryAdd("7'hg>realPesasdasdKmp!?567sfms", new VFXToken(TokensEnum.FREEZE_POSITION_TOKEN, "7'hg>realPesasdasdKmp!?567sfms", "Freeze open position", 3, typeof(HandleFreezOpenPosition)));

            LocalTokensDictionary.TryAdd("![r)e$ux(]00v^n,.1#=p6^f(F", new VFXToken(TokensEnum.GET_DELIVERY_ITEMS_TOKEN, "![r)e$ux(]00v^n,.1#=p6^f(F", "Requesting delivery items", 1, typeof(HandleGetDeliveryItemsResponse)));
            LocalTokensDictionary.TryAdd("DVSYg$5aRawaBnmVneiHrRAC^8", new VFXToken(TokensEnum.GET_ALL_DELIVERY_ITEM, "DVSYg$5aRawaBnmVneiHrRAC^8", "Get all delivery items", 0, typeof(GetDeliveryItemsResponse)));

            LocalTokensDictionary.TryAdd("e7)2_Un['JWYn/L>a9h^7jOXF^", new VFXToken(TokensEnum.CLOSE_OPEN_POSITION_TOKEN, "e7)2_Un['JWYn/L>a9h^7jOXF^", "Requesting delivery items", 22, typeof(HandleCloseRequest)));

            LocalTokensDictionary.TryAdd("fS'ERV0f^X+4pgJhAou6\\I#t$1", new VFXToken(TokensEnum.CHANGE_CLIENT_PARAM_TOKEN, "fS'ERV0f^X+4pgJhAou6\\I#t$1", "Update client parameter", 5, typeof(HandleChangeClinetParamResponse)));             
            LocalTokensDictionary.TryAdd("un7.$R\\]=;o$INYk0;`Le$'xm9", new VFXToken(TokensEnum.CLIENT_PARAMETERS_TOKEN, "un7.$R\\]=;o$INYk0;`Le$'xm9", "Client parameters", 0, typeof(HandleChangeClinetParamResponse)));
            LocalTokensDictionary.TryAdd("T!XO-:&QAu4g_x4b8B/r3MsF7e", new VFXToken(TokensEnum.NEW_ACCOUNT_HISTORY_TOKEN, "T!XO-:&QAu4g_x4b8B/r3MsF7e", "New account history", 10, typeof(HandleNewAccountHistoryReflection)));

            LocalTokensDictionary.TryAdd("':tMoMR)&Cr72IN9p4r9Lw-)s4", new VFXToken(TokensEnum.ORDER_AUDIT_TOKEN, "':tMoMR)&Cr72IN9p4r9Lw-)s4", "Order status changed", 30, typeof(HandleOrderHitResponse)));


            LocalTokensDictionary.TryAdd("4>9Ku[jJ=mU>Q#nHR/1U'xsolt", new VFXToken(TokensEnum.UPDATE_CLIENT_INFO_TOKEN, "4>9Ku[jJ=mU>Q#nHR/1U'xsolt", "Update client info", 18, typeof(UpdateClientResponse)));           


            LocalTokensDictionary.TryAdd("1aM6+\\./#04LZaI=aEJ1e7.X4j", new VFXToken(TokensEnum.UPDATE_ACCOUNT_TOKEN, "1aM6+\\./#04LZaI=aEJ1e7.X4j", "Update account", 10, typeof(UpdateAccountInfoResponse)));
            LocalTokensDictionary.TryAdd("Kf^aDW]7agh*E$Lw6_;KwX1'W)", new VFXToken(TokensEnum.TRANSFER_CLIENT_TOKEN, "Kf^aDW]7agh*E$Lw6_;KwX1'W)", "Move client", 2, typeof(TransferClientResponse)));           
            LocalTokensDictionary.TryAdd(")KH+R>FoFK(mrvk)twcb)S3uu^", new VFXToken(TokensEnum.ACCOUNT_LIQUIDATED_TOKEN, ")KH+R>FoFK(mrvk)twcb)S3uu^", "Account is liquidated", 2, typeof(AccountLiqResponse)));

            LocalTokensDictionary.TryAdd("BaU^w=noNVU<bXW1VoSDt-2TJW", new VFXToken(TokensEnum.DELETE_ACCOUNT_HISTORY_TOKEN, "BaU^w=noNVU<bXW1VoSDt-2TJW", "Delete account history", 0, typeof(DeleteAccountHistoryResponse)));

            LocalTokensDictionary.TryAdd("Zb+wY>s&%K_?X[SadXnL^B-D2L", new VFXToken(TokensEnum.CHANGE_SYMBOL_FACTORS_TOKEN, "Zb+wY>s&%K_?X[SadXnL^B-D2L", "Change symbol settings", 54, typeof(ChangeSymbolSettingsResponse)));           


            LocalTokensDictionary.TryAdd("UlQvAX-b_mi[8HU'+t7nS2m3<%", new VFXToken(TokensEnum.NEW_CLIENT_TOKEN, "UlQvAX-b_mi[8HU'+t7nS2m3<%", "Create client", 18, typeof(CreateNewClientResponse)));
            LocalTokensDictionary.TryAdd("H>sAsa&?BS6!E9r_^K=g&)^4Ad", new VFXToken(TokensEnum.GET_CLIENT_INFO_TOKEN, "H>sAsa&?BS6!E9r_^K=g&)^4Ad", "Requesting client info", 1, typeof(GetClientInfoResponse)));
            LocalTokensDictionary.TryAdd("BjaHkiXE-[,!;T?MQ:3G4Aw>@v", new VFXToken(TokensEnum.NEW_OFFICE_TOKEN, "BjaHkiXE-[,!;T?MQ:3G4Aw>@v", "Create office", 19, typeof(CreateNewOfficeResponse)));
            LocalTokensDictionary.TryAdd(";85[OsHT<0(hJH?%uU9J>j_n3*", new VFXToken(TokensEnum.GET_OFFICE_INFO_TOKEN, ";85[OsHT<0(hJH?%uU9J>j_n3*", "Requesting office info", 1, typeof(GetOfficeInfoResponse)));
            LocalTokensDictionary.TryAdd("J+.Lj\\e%5Uwe0VZrMOCKhpWu.o", new VFXToken(TokensEnum.UPDATE_OFFICE_INFO_TOKEN, "J+.Lj\\e%5Uwe0VZrMOCKhpWu.o", "Update office info", 18, typeof(UpdateOfficeResponse)));
            LocalTokensDictionary.TryAdd("sBvD]SBLb\\O!Zo>IpOI1R5Nb%Q", new VFXToken(TokensEnum.DELETE_CLIENT_TOKEN, "sBvD]SBLb\\O!Zo>IpOI1R5Nb%Q", "Delete client", 2, typeof(DeleteClientResponse)));
            LocalTokensDictionary.TryAdd("HN7Y>Yj>7+h@S7Do=4(;t#r24W", new VFXToken(TokensEnum.NEW_ACCOUNT_TOKEN, "HN7Y>Yj>7+h@S7Do=4(;t#r24W", "Create account", 11, typeof(CreateNewAccountResponse)));
            LocalTokensDictionary.TryAdd("J*`i@/^Yoh4oj,((64'UL;VuI(", new VFXToken(TokensEnum.DELETE_ACCOUNT_TOKEN, "J*`i@/^Yoh4oj,((64'UL;VuI(", "Delete account", 3, typeof(DeleteAccountResponse)));
            LocalTokensDictionary.TryAdd(".wG2^<k)!\\'V'u(5H7/Ep+.s/,", new VFXToken(TokensEnum.DELETE_POS_LIQ_TOKEN, ".wG2^<k)!\\'V'u(5H7/Ep+.s/,", "Delete close position", 0, typeof(HandleDeleteAccountHistoryRow)));

            LocalTokensDictionary.TryAdd("dr%i59%pw8P?32,VTl(2XI:j<v", new VFXToken(TokensEnum.CLOSE_HEDGE_TOKEN, "dr%i59%pw8P?32,VTl(2XI:j<v", "Close by hedge", 10, typeof(HandleCloseByHedgeRequest)));

            // GetMails, GetMailBody and DeleteMail send the first three of these tokens, and
            // MAIL_DELETED_TOKEN is listed with the same handler type as DELETE_MAIL_TOKEN.
            LocalTokensDictionary.TryAdd("D2VsJcu,L50eq)GZNipXbpWk8-", new VFXToken(TokensEnum.GET_ALL_MAILS_TOKEN, "D2VsJcu,L50eq)GZNipXbpWk8-", "Requesting mails", 3, typeof(HandleMailsRequest)));
            LocalTokensDictionary.TryAdd("XT&LfToh]S&+WP5a[wBzheP79)", new VFXToken(TokensEnum.GET_MAIL_TOKEN, "XT&LfToh]S&+WP5a[wBzheP79)", "Requesting mail", 3, typeof(HandleMailBodyRequest)));
            LocalTokensDictionary.TryAdd("[g&ctIfZ1.gXMdJA?>ccWD)@3]", new VFXToken(TokensEnum.DELETE_MAIL_TOKEN, "[g&ctIfZ1.gXMdJA?>ccWD)@3]", "Delete Mail", 3, typeof(HandleDeleteMailRequest)));
            LocalTokensDictionary.TryAdd("F#uq#0o4uaeYc^]59MC#M=dYUF", new VFXToken(TokensEnum.MAIL_DELETED_TOKEN, "F#uq#0o4uaeYc^]59MC#M=dYUF", " Mail Deleted", 3, typeof(HandleDeleteMailRequest)));

            // Sent by SendMailToUN and SendMailToDept in turn, and each is answered by its own
            // handler type.
            LocalTokensDictionary.TryAdd("Z!cNlr\\t18lub&>6#)c\\q,q[e6", new VFXToken(TokensEnum.SEND_MAIL_TO_UN_TOKEN, "Z!cNlr\\t18lub&>6#)c\\q,q[e6", "Send Mail  to un", 7, typeof(HandleSendMailRequest)));
            LocalTokensDictionary.TryAdd("DfQWc1KWc4Z#@1ADcgB^7Y", new VFXToken(TokensEnum.SEND_MAIL_TO_DEP_TOKEN, "DfQWc1KWc4Z#@1ADcgB^7Y", "Send Mail  to department", 7, typeof(HandleSendMail)));
            LocalTokensDictionary.TryAdd("*q7n9_1Fr1ej>:d9'+C;S2[3tw", new VFXToken(TokensEnum.NEW_MAIL_TOKEN, "*q7n9_1Fr1ej>:d9'+C;S2[3tw", "new mail", 7, typeof(HandleNewMailResult)));

            // GetChartHistory and GetHalfTick send the chart-data and half-tick tokens. The
            // no-argument GetChartHistory overload sends the scroll-history token.
            LocalTokensDictionary.TryAdd("34MWV)sEURr7Q$hJQB-a4399=", new VFXToken(TokensEnum.GET_CHART_DATA_TOKEN, "34MWV)sEURr7Q$hJQB-a4399=", "Requesting symbol chart history", 4, typeof(HandleGetChartHistory)));
            LocalTokensDictionary.TryAdd("Fb+GiSd:'WM]@X/pAh/L#bj:FN", new VFXToken(TokensEnum.GET_SYMBOL_HALF_TICK_TOKEN, "Fb+GiSd:'WM]@X/pAh/L#bj:FN", "Requesting symbol half tick", 3, typeof(HandleGetHalfTick)));
            LocalTokensDictionary.TryAdd(">>.h-.YgCf+rL1s)p-N+`xn.-?", new VFXToken(TokensEnum.GET_SYMBOL_HISTORY_SCROLL_TOKEN, ">>.h-.YgCf+rL1s)p-N+`xn.-?", "Requesting symbol scroll history", 4, typeof(HandleGetChartScrollHistory)));

            // GetNews sends the headlines token only when news is enabled, and its ID overload
            // sends the body token.
            LocalTokensDictionary.TryAdd("e[qjeeJaR/<JomBuMwHe<'nSlh", new VFXToken(TokensEnum.GET_NEWS_HEADLINES_TOKEN, "e[qjeeJaR/<JomBuMwHe<'nSlh", "Requesting news headlines", 0, typeof(HandleGetNewsHeadlines)));
            LocalTokensDictionary.TryAdd("Jymvn45RFGeds/u&tyGF3", new VFXToken(TokensEnum.NEWS_TOKEN, "Jymvn45RFGeds/u&tyGF3", "New News", 3, typeof(HandleNewNews)));
            LocalTokensDictionary.TryAdd("pcY\\]^Tyhggf#wdbbmnED/", new VFXToken(TokensEnum.GET_NEWS_BODY_TOKEN, "pcY\\]^Tyhggf#wdbbmnED/", "Requesting news body", 1, typeof(HandleGetNewsDetails)));

            // Sent by getDepartments only while DepartmentsBuffer is empty.
            LocalTokensDictionary.TryAdd("DIQWcsKWc45#@1ADcVB^7Y", new VFXToken(TokensEnum.GET_DEPARTMENTS_TOKEN, "DIQWcsKWc45#@1ADcVB^7Y", "Requesting departments", 1, typeof(HandleDepartmentsRequest)));

            // Sent by AcceptTerms with the login client ID. The reply is handled by
            // HandleDummyRequest.
            LocalTokensDictionary.TryAdd("3'aq<Qz%Ax<.qAfQ?uC;4eo*Qx", new VFXToken(TokensEnum.ACCEPT_TERMS_TOKEN, "3'aq<Qz%Ax<.qAfQ?uC;4eo*Qx", "Accept risk warning terms", 1, typeof(HandleDummyRequest)));
            // Sent by OnlinePaymentRequest, whose charge view model is called back after this
            // reply.
            LocalTokensDictionary.TryAdd("a]l(1s%W((40vcnn!Wbnne1#=", new VFXToken(TokensEnum.ONLINE_PAYMENT_TRANS_TOKEN, "a]l(1s%W((40vcnn!Wbnne1#=", "Online Payment Transaction", 5, typeof(HandleOnlinePaymentRequest)));
            // Sent by ChangePassword with the old and new passwords.
            LocalTokensDictionary.TryAdd("WEqjeeJaR-<JomBuMwHe<'nSlh", new VFXToken(TokensEnum.CHANGE_PASSWORD_TOKEN, "WEqjeeJaR-<JomBuMwHe<'nSlh", "Change Password", 4, typeof(HandleChangePassword)));

            LocalTokensDictionary.TryAdd("uepcZ$@u_22_jq!X6@lhct$_%B", new VFXToken(TokensEnum.NEW_HIGH_LOW_TOKEN, "uepcZ$@u_22_jq!X6@lhct$_%B", "High/Low", 4, typeof(HandleNewHighLow)));
            LocalTokensDictionary.TryAdd("5$!C)>g7vS`h[\\*fQiKK9Bgga#", new VFXToken(TokensEnum.NEW_SERVER_TICK_TOKEN, "5$!C)>g7vS`h[\\*fQiKK9Bgga#", "New Candle", 11, typeof(HandleNewCanlde)));

            LocalTokensDictionary.TryAdd("cML6RlIYf0`F!+FvX[\\f`$lPjl", new VFXToken(TokensEnum.UPDATE_UNIT_TOKEN, "cML6RlIYf0`F!+FvX[\\f`$lPjl", "Update unit", 3, typeof(HandleUpdateUnit)));
            LocalTokensDictionary.TryAdd("iL\\K1,e<I3)vtWN&nI787W8slI", new VFXToken(TokensEnum.UPDATE_OTHER_CLIENT_TOKEN, "iL\\K1,e<I3)vtWN&nI787W8slI", "Update unit", 3, typeof(HandleUpdateOtherClient)));
            LocalTokensDictionary.TryAdd("rk/HS2KU(b6!%lcT6^2QXx:YM(", new VFXToken(TokensEnum.TIME_TOKEN, "rk/HS2KU(b6!%lcT6^2QXx:YM(", "Server Time", 0, typeof(HandleTimeToken)));

            // These alert tokens pair with CreateAlert, GetAlerts, UpdateAlert and DeleteAlert at
            // the end of this class.
            LocalTokensDictionary.TryAdd("e&E,+?9%[sx]]x@ZkvZtE:(_J2", new VFXToken(TokensEnum.NEW_ALERT_TOKEN, "e&E,+?9%[sx]]x@ZkvZtE:(_J2", "New Alert", 6, typeof(HandleNewAlert)));
            LocalTokensDictionary.TryAdd("oi0*!.B1wmTa-7#ief>HQgR23A", new VFXToken(TokensEnum.GET_ALL_ALERTS_TOKEN, "oi0*!.B1wmTa-7#ief>HQgR23A", "Request All Alerts", 2, typeof(HandleRequestAlerts)));
            LocalTokensDictionary.TryAdd("05er:4(KK<19Tl+lLqcmiOCiZ5", new VFXToken(TokensEnum.UPDATE_ALERT_TOKEN, "05er:4(KK<19Tl+lLqcmiOCiZ5", "Update Alert", 8, typeof(HandleUpdateAlerts)));

            LocalTokensDictionary.TryAdd("v>[hY6EBbmwOuIEthcJa?vYK$k", new VFXToken(TokensEnum.DELETE_ALERT_TOKEN, "v>[hY6EBbmwOuIEthcJa?vYK$k", "Delete alert", 5, typeof(HandleDeleteAlerts)));
            LocalTokensDictionary.TryAdd("a2r^qw2w4d4d5d4rew./mP=$bl", new VFXToken(TokensEnum.ALERT_HIT_TOKEN, "a2r^qw2w4d4d5d4rew./mP=$bl", "Alert status changed", 8, typeof(HandleAlertHit)));
            LocalTokensDictionary.TryAdd("a+R4O.<bmW[Sq.AiC+78xEIg,O", new VFXToken(TokensEnum.MESSAGE_TOKEN, "a+R4O.<bmW[Sq.AiC+78xEIg,O", "Brodacast Message Received", 8, typeof(HandleBroadcastMessage)));

            LocalTokensDictionary.TryAdd("LNHHg$9aRaBmBnmVneirHRAC^8", new VFXToken(TokensEnum.GET_SYM_DEL_ITEM, "LNHHg$9aRaBmBnmVneirHRAC^8", "get Symbol Delivery Items", 1, typeof(HandleGetSymbolDeliveryItemsResponse)));
            
            // GetFixedOrders sends GET_FIXED_ORDER and NewFixedOrder sends NEW_FIXED_ORDER_TOKEN.
            // The third entry is a separate key with its own handler type.
            LocalTokensDictionary.TryAdd("b3s&8ye{FKhlIoeoel./mP=$bl", new VFXToken(TokensEnum.GET_FIXED_ORDER, "b3s&8ye{FKhlIoeoel./mP=$bl", "Request Fixed orders", 2, typeof(HandleFixedOrdersRequest)));
            LocalTokensDictionary.TryAdd("3<tdrSwaZacFLBznei!grRAC<5", new VFXToken(TokensEnum.NEW_FIXED_ORDER_TOKEN, "3<tdrSwaZacFLBznei!grRAC<5", "New Fixed order", 11, typeof(HandleNewFixedOrderRequest)));
            LocalTokensDictionary.TryAdd("6?fgyrwiDeSFLBznei!grRAC<5", new VFXToken(TokensEnum.NEW_FIXED_TOKEN, "6?fgyrwiDeSFLBznei!grRAC<5", "New Fixed order", 11, typeof(HandleNewFixedOrderRefliction)));

            // Sent by SendDeliveryOrder, which adds the fixed flag and main ticket to the usual
            // market-order fields.
            LocalTokensDictionary.TryAdd("FRWvb$orZtilmizerd!duOAC*9", new VFXToken(TokensEnum.SENT_DELIVERY_TOKEN, "FRWvb$orZtilmizerd!duOAC*9", "Send Delivery", 18, typeof(HandleDeliveryOrder)));

            // GetALLProvider sends GET_ALL_PROVIDER with an empty parameter list.
            LocalTokensDictionary.TryAdd("BFSYH$5aZacdklznei!HrRAC^8", new VFXToken(TokensEnum.GET_ALL_PROVIDER, "BFSYH$5aZacdklznei!HrRAC^8", "GET ALL PROVIDER", 0, typeof(HandleProviderRequest)));
            LocalTokensDictionary.TryAdd("K3z^qw7w3d5d6d5rew./mP=%NL", new VFXToken(TokensEnum.ADD_PROVIDER_TOKEN, "K3z^qw7w3d5d6d5rew./mP=%NL", "add new provider", 0, typeof(HandleNewProviderRequest)));
            LocalTokensDictionary.TryAdd("8<RMH$EaZacdklznei!grTBD>6", new VFXToken(TokensEnum.UPDATE_PROVIDER_TOKEN, "8<RMH$EaZacdklznei!grTBD>6", "delete provider", 7, typeof(HandleUpdateProviderRequest)));
            LocalTokensDictionary.TryAdd("9RSYH$EaZacdklznei!grRAC/5", new VFXToken(TokensEnum.DELETE_PROVIDER_TOKEN, "9RSYH$EaZacdklznei!grRAC/5", "update provider", 1, typeof(HandleDeleteProviderRequest)));


            LocalTokensDictionary.TryAdd("9>JNI$EaZacdklznei!grRAC<5", new VFXToken(TokensEnum.UPDATE_DELIVERY_TOKEN, "9>JNI$EaZacdklznei!grRAC<5", "update Delivery Item", 8, typeof(HandleUpdateDeliveryItemRequest)));
            LocalTokensDictionary.TryAdd("1svYR.EaGacdkMznripgrfAC*D", new VFXToken(TokensEnum.DELETE_DELIVERY_TOKEN, "1svYR.EaGacdkMznripgrfAC*D", "update Delivery Item", 1, typeof(HandleDeleteDeliveryItemRequest)));
            LocalTokensDictionary.TryAdd("G5c*qw7w3d5d6d5rew./mL.$MO", new VFXToken(TokensEnum.DELETE_DELIVERY_TOKEN, "G5c*qw7w3d5d6d5rew./mL.$MO", "New Delivery Item", 8, typeof(HandleNewDeliveryItemRequest)));

            // The three statement tokens are sent by GetStatementReport, GetTransStatementReport
            // and GetPosStatementReport with caller-supplied client, account and date range.
            LocalTokensDictionary.TryAdd(".DVQa+=!er;4t1E@=wSO,p#f`6", new VFXToken(TokensEnum.GET_STMT_ACCOUNTS_TOKEN, ".DVQa+=!er;4t1E@=wSO,p#f`6", "Get Account Statement", 4, typeof(HandleStatementReport)));
            LocalTokensDictionary.TryAdd("sJ`C5VQIZd&.)%Qu4?oK5k',uj", new VFXToken(TokensEnum.GET_STMT_ACC_TRANS_TOKEN, "sJ`C5VQIZd&.)%Qu4?oK5k',uj", "Get History statement", 4, typeof(HandleTransStatementReport)));
            LocalTokensDictionary.TryAdd("ix2[XvF%n/6VaOq&udfcSH%$@E", new VFXToken(TokensEnum.GET_STMT_ACC_POS_TOKEN, "ix2[XvF%n/6VaOq&udfcSH%$@E", "Get statement open trades", 4, typeof(HandlePosStatementReport)));

            // SubmitOTP sends the code, and ResendOTP sends the login client ID under SEND_OTP.
            LocalTokensDictionary.TryAdd("gnYJfHagnmtfFbiser.hdr6ACe1", new VFXToken(TokensEnum.SUBMIT_OTP_TOKEN, "gnYJfHagnmtfFbiser.hdr6ACe1", "Submit otp", 1, typeof(HandleSubmitOTP)));
            LocalTokensDictionary.TryAdd("HRJ9Hagnmtilmi$er.oduOAC*0", new VFXToken(TokensEnum.SEND_OTP, "HRJ9Hagnmtilmi$er.oduOAC*0", "resend otp", 1, typeof(HandleResendOTPRequest)));


            // The handshake arrives through the push branch of ReceiveFromServer, so
            // HandleShakeMessage runs only while IsBusy is false.
            LocalTokensDictionary.TryAdd("ZQ+wY<s&%K_?x[SadXnL^B-D2L", new VFXToken(TokensEnum.CONNECT_HANDCHAKE_TOKEN, "ZQ+wY<s&%K_?x[SadXnL^B-D2L", "Handshake", 1, typeof(ServerMessages.HandleShakeMessage)));

            // Routing is the one non-reply token handled even while IsBusy is true. It neither
            // clears IsWaiting nor sends the next queued request.
            LocalTokensDictionary.TryAdd("/eC*J5)u1N7itLb8$-8S`L4kfw", new VFXToken(TokensEnum.ROUT_SERVER_TOKEN, "/eC*J5)u1N7itLb8$-8S`L4kfw", "server routing", 2, typeof(HandleRoutingResult)));

            // The session settings are stored only after the table is built. ConnectAsync below,
            // and SendAuthentication after the connection completes, read them.
            LoginViewModel = loginviewmodel;            
            Address = address;
            Port = port;
            Username = username.ToUpper();
            Password = password;
            this.isSilentLogin = _isSilentLogin;
            UserType = "CLIENT";
            WLID = WlId;
            FCMToken = fcmtoken;
            // Re-resolves the selected server by company name against the current server list. If
            // nothing matches, the constructor returns before connecting, and the session object
            // exists but never connects.
            VertexAppManager.Instance.SelectedServer = VertexAppManager.Instance.Servers.ServersList.Where(a => a.CompanyName == VertexAppManager.Instance.SelectedServer.CompanyName).FirstOrDefault();
            
            if (VertexAppManager.Instance.SelectedServer ==  null)
            {
                // The toast and the hidden loading dialog let the user leave the login screen's
                // busy state, even though no connection is attempted.
                App.ToastMSG("Unable to find server", true);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return ;
            }
            // Authentication is sent from OnConnected, not here, because the socket is not usable
            // until the connection completes.
            ConnectAsync();
        }

        /// <summary>
        /// Handles socket failures by category. Hard connection failures return the user to the
        /// login page. Loss of network asks the user to check their connection. Any other error
        /// triggers a silent re-login with the stored UserInfo, but only while the device reports
        /// internet access.
        /// </summary>
        protected override void OnError(System.Net.Sockets.SocketError Err)
        {
            // Five hard connection errors share the first branch. Every other socket error,
            // NetworkUnreachable included, goes to the default branch.
            switch (Err)
            {
                case System.Net.Sockets.SocketError.ConnectionAborted:
                case System.Net.Sockets.SocketError.ConnectionRefused:
                case System.Net.Sockets.SocketError.ConnectionReset:
                case System.Net.Sockets.SocketError.Shutdown:
                case System.Net.Sockets.SocketError.TimedOut:
                    // The quote view model is cleared so that a later login builds a fresh one
                    // rather than reusing data from the dead session.
                    VertexAppManager.Instance.QuoteViewModel = null;
                    // The shared login view model stops showing its loading state, so the user can
                    // try again.
                    VertexAppManager.Instance.LoginViewModel.Loading = false;
                    VertexAppManager.Instance.QuoteViewModel = null;
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("ServerUnreachable"), true);
                    // The journal entry records the failure next to the toast shown to the user.
                    App.SaveInJournal("Cannot login, server unreachable");                   
                    // Page changes are made on the main thread because this handler runs on the
                    // socket's callback thread.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The login page is not pushed again when it is already on top of the
                        // stack. Any failure while inspecting the stack also aborts the
                        // navigation, so the UI is left as it is.
                        try
                        {                           
                            // The index comes from the count of MainPage's navigation stack but is
                            // applied to VertexAppManager's Navigation stack. If it is out of
                            // range, the exception falls into the catch below and navigation is
                            // skipped.
                            if (VertexAppManager.Instance.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].GetType() == VertexAppManager.Instance.LoginViewModel.page.GetType())
                                return;
                        }
                        catch (Exception ex)
                        {
                            return;
                        }

                        // Replacing MainPage with a new NavigationPage discards the whole previous
                        // page stack, not just the top page.
                        Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                    });
                    break;
                default:
                    
                    // Unlike the hard failures, this path replaces the page without checking what
                    // is on top of the stack, and it does not clear the quote view model.
                    if (Err ==  System.Net.Sockets.SocketError.NetworkUnreachable)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage = new NavigationPage(new GarmeNix.Views.LoginPage());
                            App.ToastMSG(LocalizationResourceManager.Current.GetValue("CheckConnection"), true);       
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        });
                    }
                    else
                    {
                        // The reconnect runs off the socket callback thread. IsBusy is forced to
                        // false before the check below, so the early return inside cannot fire on
                        // that flag.
                        Task.Run(async () =>
                        {
                            VertexAppManager.Instance.ClientService.IsBusy = false;
                            // Connectivity is read from Xamarin.Essentials. Without internet
                            // access nothing happens, and the session stays down until something
                            // else reconnects it.
                            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                            {
                                if (VertexAppManager.Instance.ClientService.IsBusy && VertexAppManager.Instance.ClientService.IsConnectedToServer)
                                    return;

                                // The old socket and per-session state are reset before
                                // ChangeLogin reconnects. ChangeLogin looks up the server by the
                                // name stored with the user, not by the current SelectedServer.
                                VertexAppManager.Instance.ClientService.Logout();
                                var SelectedServer = VertexAppManager.Instance.Servers.ServersList.Where(a => a.CompanyName == VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName).FirstOrDefault();                                                                
                                VertexAppManager.Instance.ClientService.ChangeLogin(VertexAppManager.Instance.LoginViewModel.UserInfo, SelectedServer);
                            }
                            return;
                        });
                    }                    
                    break;
            }

          
        }

        /// <summary>
        /// Authentication is sent on a worker task so the connect callback returns at once.
        /// </summary>
        protected override void OnConnected()
        {
            Task.Run(() =>
            {
                SendAuthentication();
            });
        }
        /// <summary>
        /// Only the protocol-level flag is cleared here. IsConnected, from the base class, reflects
        /// the socket itself, and most senders check both.
        /// </summary>
        protected override void OnDisconnected()
        {
            IsConnectedToServer = false;
        }

        /// <summary>
        /// Reassembles rows from arbitrary socket chunks. A chunk that does not end on m_SROWEND is
        /// stored, and nothing is handled until a later chunk completes the row. For example,
        /// "A…+3!B…" followed by "…+3!" is handled as one string containing two rows.
        /// </summary>
        protected override void OnReceived(byte[] buffer, long offset, long size)
        {

            // ServerTime holds the local clock at the last receipt, not a time sent by the server.
            if (VertexAppManager.Instance.ClientService != null)
                VertexAppManager.Instance.ClientService.ServerTime = DateTime.Now;
            // Any received chunk closes the waiting indicator, even one that is only a partial row
            // and is held back in vBuffer.
            App.HideWaiting();
            base.OnReceived(buffer, offset, size);
            // Only the bytes from offset for size are decoded, as UTF-8.
            var s = Encoding.UTF8.GetString(buffer, (int)offset, (int)size);
            if (!s.EndsWith(m_SROWEND))
                {
                    vBuffer += s;
                    return;
                }
                // Only when an earlier chunk ended mid-row is the buffer prepended. The joined
                // text is then treated as if it had arrived in one chunk, and the buffer is
                // emptied for the next row.
                if (vBuffer.Length > 0)
                {
                    vBuffer += s;
                    s = vBuffer;
                    vBuffer = "";
                }
           
            // Splitting on the row end drops the marker, and it is added back to each piece so
            // that GetParametersString can find the row end. Because the text ends on the marker,
            // the last piece is empty. That empty piece becomes just "+3!", which has no TKN_END,
            // and GenerateServerMessage ignores it.
            var l = new List<string>(s.Split(new string[] { m_SROWEND }, System.StringSplitOptions.None));
          
            // Rows are handled in order and synchronously, before OnReceived returns, so a slow
            // handler delays every later row in the same chunk.
            l.ForEach(x => GenerateServerMessage(x + m_SROWEND));   

        }

        /// <summary>
        /// Makes accountId the active account. It persists the user list and the chosen account to
        /// SQLite, clears all per-account buffers on the UI thread, then requests the account's
        /// data. When offline it only clears the loading flag and returns without changing
        /// anything.
        /// </summary>
        internal void SelectAccount(long accountId)
        {
            // Both the protocol flag and the socket state must be up. Otherwise only the
            // account-loading flag is reset, so the UI does not wait for data that will not come.
            if (!IsConnected || !IsConnectedToServer )
            {
                VertexAppManager.Instance.DataBuffer.isLoadingAccount = false;
                return;
            }

            // The new account ID goes into the live UserInfo before the user list is written out.
            VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID = accountId;
            // The UserInfo table is replaced as a whole. Every row is deleted, then the in-memory
            // AllUsersInfoList is inserted again, with the final true asking sqlite-net to run the
            // insert in one transaction.
            VertexAppManager.Instance.DBConn.db.DeleteAll<UserInfo>();
            VertexAppManager.Instance.DBConn.db.InsertAll(VertexAppManager.Instance.ClientService.LoginViewModel.AllUsersInfoList, typeof(UserInfo), true);
            VertexAppManager.Instance.DataBuffer.AccountSummary.LabelsVisibility = false;
            // Marks that the account changed so that views reading the data buffer can reload.
            VertexAppManager.Instance.DataBuffer.SelectedAccountChanged = true;
            // The account must already be in AccountsBuffer. The lines below read CurrentAccount
            // without a null check.
            VertexAppManager.Instance.DataBuffer.CurrentAccount = VertexAppManager.Instance.DataBuffer.AccountsBuffer.FirstOrDefault(x => x.AccountId == accountId);
            App.SaveInJournal(string.Format("Client {0}: {1} is Selected Under {2} Server.", VertexAppManager.Instance.DataBuffer.CurrentAccount.username, VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId, VertexAppManager.Instance.LoginViewModel.UserInfo.ServerName));
            // The stored selection for this client is removed before the insert, so at most one
            // selected row per client is kept.
            VertexAppManager.Instance.DBConn.DeleteSelectedAccount(VertexAppManager.Instance.DataBuffer.CurrentAccount.ClientId.ToString());
            // The chosen account row is inserted and committed right after the previous selection
            // for the same client is deleted.
            VertexAppManager.Instance.DBConn.db.Insert(VertexAppManager.Instance.DataBuffer.CurrentAccount);
            VertexAppManager.Instance.DBConn.db.Commit();

            // SelectedAccountID and SelectedClientID are what the request methods below send, so
            // they must be set before RefreshIsUsed, GetComplementData and GetAlerts run.
            SelectedAccountID = accountId;
            SelectedClientID = VertexAppManager.Instance.DataBuffer.CurrentAccount.ClientId;
            VertexAppManager.Instance.DataBuffer.AccountSummary.SelectedAccount = VertexAppManager.Instance.DataBuffer.CurrentAccount;
            // The same selection is mirrored into the account summary and the app manager for code
            // that reads it from there.
            VertexAppManager.Instance.SelectedAccount = accountId;
            // Builds the display name from the non-empty name parts, joined by single spaces. For
            // example, "Ann", "", "", "Lee" gives "Ann Lee".
            VertexAppManager.Instance.LoginViewModel.UserInfo.FullName = VertexAppManager.Instance.DataBuffer.CurrentAccount.FirstName;

            if (!string.IsNullOrEmpty(VertexAppManager.Instance.DataBuffer.CurrentAccount.SecondName))
            {
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += string.Concat(" ", VertexAppManager.Instance.DataBuffer.CurrentAccount.SecondName);
            }
            if (!string.IsNullOrEmpty(VertexAppManager.Instance.DataBuffer.CurrentAccount.ThirdName))
            {
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += string.Concat(" ", VertexAppManager.Instance.DataBuffer.CurrentAccount.ThirdName);
            }
            if (!string.IsNullOrEmpty(VertexAppManager.Instance.DataBuffer.CurrentAccount.LastName))
            {
                VertexAppManager.Instance.LoginViewModel.UserInfo.FullName += string.Concat(" ", VertexAppManager.Instance.DataBuffer.CurrentAccount.LastName);
            }

            // The buffers are bound to the UI, so they are cleared on the main thread, and the
            // requests below go out only once they are, lest the new account's replies be cleared.
            Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
            {
                
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Clear();
                // HistoryBuffer is the only buffer checked for null here. The others must already
                // exist.
                if(VertexAppManager.Instance.DataBuffer.HistoryBuffer !=null)
                    VertexAppManager.Instance.DataBuffer.HistoryBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.NetTradeBuffer.Clear();

                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Clear();
                VertexAppManager.Instance.DataBuffer.AlertsBuffers.Clear();
                VertexAppManager.Instance.DataBuffer.AccountSummary.ClearData();

                // The flyout menu shows the newly selected account.
                VertexAppManager.Instance.FlyoutPage1Flyout.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);
                // The users view is updated only when both its view model and its page have been
                // created.
                if (VertexAppManager.Instance.UsersViewModel!=null && VertexAppManager.Instance.UsersPage!=null )                
                    VertexAppManager.Instance.UsersViewModel.SetUsername(VertexAppManager.Instance.DataBuffer.CurrentAccount);

            }).Wait();
            // The loading dialog shown here is hidden by SendToServer's offline paths or by
            // whatever handles the replies.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("", null);
            // RefreshIsUsed is sent first, and the complement data and alerts are queued behind
            // it. Replies arrive in that order because only one request is outstanding at a time.
            RefreshIsUsed(SelectedClientID.ToString());

            // A forced blocking collection of all generations runs after the old account's buffers
            // are cleared, before the next request is queued.
            GC.Collect(2, GCCollectionMode.Forced);
            GetComplementData(SelectedAccountID);
                                   
            // The handshake flag is reset, so code waiting on it sees the account change as a
            // fresh start.
            VertexAppManager.Instance.DataBuffer.Handeshakerecieved = false;
            // Alerts are requested last, behind RefreshIsUsed and GetComplementData, so their
            // reply arrives after theirs.
            GetAlerts();

            // The history page, when it exists, is told to reload for the new account.
            if (VertexAppManager.Instance.HistoryPage != null)
                VertexAppManager.Instance.HistoryPage.SelectedAccountChanged = true;
        }
        
        internal void StartSendPrices()
        {
            // Asks the server to start sending prices. No parameters are sent, and the price rows
            // then arrive as pushes.
            SendToServer(new ClientRequest(this, TokensEnum.START_MARKET_TOKEN, null, "Start Sending Prices", LocalTokensDictionary, SID));

        }

        internal void OnlinePaymentRequest(long clientid, long accountid, decimal amount, string description,ViewsModels.ChargeAccountViewModel chargeAccountViewModel)
        {
            // The amount is formatted with decimal.ToString in the current culture, and the
            // description is sent as given.
            var p = new List<string> { clientid.ToString(), accountid.ToString(), amount.ToString(), description };
            // The charge view model is attached so that its OnCallBack runs after the reply has
            // been handled.
            SendToServer(new ClientRequest(this, TokensEnum.ONLINE_PAYMENT_TRANS_TOKEN, p, "Sending Online Payment Transaction", LocalTokensDictionary, SID, chargeAccountViewModel));

        }

        internal void GetSymbolsUnits()
        {
            // Requests units with no parameters. The reply goes to HandleUnitsRequest.
            SendToServer(new ClientRequest(this, TokensEnum.GET_UNITS_TOKEN, null, "Requesting Units", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Reads a comma-separated globals row. Field 3 is the valid-lots setting, stored as an
        /// absolute value, and field 2 is the requote timer. Fewer than four fields, or non-numeric
        /// values, throw.
        /// </summary>
        internal void SetGlobals(string v)
        {
            string[] p = v.Split(new char[] { ',' });
            // For example, the row "a,b,5,-3" sets ValidLotsLocation to 3 and RequoteTimer to 5.
            VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation = Math.Abs(long.Parse(p[3]));
            VertexAppManager.Instance.DataBuffer.GlobalsBuffer.RequoteTimer = int.Parse(p[2]);
        }

        internal void GetComplementData(long AccountID)
        {
            // SelectedClientID is read here rather than passed in, so SelectAccount sets it before
            // calling this method.
            var p = new List<string> {  SelectedClientID.ToString(), AccountID.ToString()};
            SendToServer(new ClientRequest(this, TokensEnum.GET_ACCOUNT_COMPLEMENT_DATA_TOKEN, p, "Get Complement Data", LocalTokensDictionary, SID));
        }

        internal void GetPrivs()
        {
            // Sends the selected client, not the login client, with the literal client type.
            var p = new List<string> { SelectedClientID.ToString(), "CLIENT" };
            SendToServer(new ClientRequest(this, TokensEnum.GET_PRIVS_TOKEN, p, "Get Privs", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Nothing is sent until an account has been selected, because SelectedAccountID stays 0
        /// until then.
        /// </summary>
        internal void GetOpenPositions()
        {
            if (SelectedAccountID == 0)
                return;

            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GETOPENPOS_TOKEN, p, "Get Open Positions", LocalTokensDictionary, SID));
        }

        internal void GetOrders()
        {
            // Unlike GetOpenPositions, this sends even when no account is selected, in which case
            // the account ID is 0.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_PENDING_ORDERS_TOKEN, p, "Get Pending Orders", LocalTokensDictionary, SID));
        }

        internal void GetFixedOrders()
        {
            // Same client and account pair as GetOrders, under the fixed-order token.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_FIXED_ORDER, p, "Get Fixed Orders", LocalTokensDictionary, SID));
        }
           
        internal void GetALLProvider()
        {
            // Sent with an empty list rather than null.
            var p = new List<string> { };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ALL_PROVIDER, p, "Get all Provider", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// The leading "2" and, for mail requests, the fixed values in the same list positions are
        /// sent as they stand. Mail is keyed by LoginClientID, not by the selected client.
        /// </summary>
        internal void GetMails()
        {
            var p = new List<string> { "2", LoginClientID.ToString(), "1" };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ALL_MAILS_TOKEN, p, "Requesting mails", LocalTokensDictionary, SID));
        }

        internal void GetNews()
        {
            // When news is disabled, nothing is sent and no callback is made.
            if (VertexAppManager.Instance.DataBuffer.EnableNews)
            {
                SendToServer(new ClientRequest(this, TokensEnum.GET_NEWS_HEADLINES_TOKEN, null, "Requesting News", LocalTokensDictionary, SID));
            }
        }
        internal void GetNews(string ID)
        {
            // The ID overload fetches one article body and does not check EnableNews.
            var p = new List<string> { ID };
            SendToServer(new ClientRequest(this, TokensEnum.GET_NEWS_BODY_TOKEN, p, "Requesting News Details", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Reconnects to another server with another user's credentials and always as a silent
        /// login. The server IP must be a literal address, because IPAddress.Parse accepts no host
        /// names. If any step throws, for example on a bad port or IP, the catch still records the
        /// server and calls ConnectAsync with whatever endpoint was set before.
        /// </summary>
        public void ChangeLogin(UserInfo newUser, Server server)
        {
            
            try
            {
                // The handshake flag is reset so that code waiting on it waits for the new
                // server's handshake.
                VertexAppManager.Instance.DataBuffer.Handeshakerecieved = false;
                // Pushes from the new connection are ignored until something clears IsBusy after
                // login.
                IsBusy = true;
                Address = server.ip;
                // int.Parse throws on a port that is not numeric, which leads to the catch block.
                Port = int.Parse(server.port);
                // Endpoint is replaced so that ConnectAsync targets the new server, not the old
                // address.
                Endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(Address), Port);
                // The stored credentials are replaced, and OnConnected sends them through
                // SendAuthentication.
                Username = newUser.Username.ToUpper();
                Password = newUser.Password;
                isSilentLogin = true;
                WLID = server.WLID;

                VertexAppManager.Instance.ClientService.IsLogining = true;
                VertexAppManager.Instance.SelectedServer = server;
                // Authentication follows from OnConnected once this connection completes.
                ConnectAsync();
            }
            catch (Exception ex)
            {
                // The new server is recorded even on failure, and a connection is still attempted
                // before the error is reported.
                VertexAppManager.Instance.SelectedServer = server;
                ConnectAsync();
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        internal void GetMailBody(string MailID)

        {
            // Same leading "2" and LoginClientID as GetMails, with the mail ID in third place.
            var p = new List<string> { "2", LoginClientID.ToString(), MailID };
            SendToServer(new ClientRequest(this, TokensEnum.GET_MAIL_TOKEN, p, "Requesting mail", LocalTokensDictionary, SID));
        }

        internal void GetAllSymbolsDelivryItems()
        {
            // Requests the delivery items of every symbol in one request.
            // GetAllSymbolsDelivryItems2 asks symbol by symbol instead.
            GetALLDeliveryItems();
        }

        /// <summary>
        /// Sends one delivery-item request per delivery symbol. Each request queues behind the
        /// previous one, so N symbols cost N round trips.
        /// </summary>
        internal void GetAllSymbolsDelivryItems2()
        {
            foreach (MWSymbol value in VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values)
            {
                // Only symbols flagged IsDelivery are asked for, so a buffer with no delivery
                // symbols sends nothing.
                if (value.IsDelivery)
                {
                    GetDeliveryItems(value.Id);
                }
            }
        }



        internal void DeleteMail(string MailID)

        {
            // Same layout as GetMailBody, under the delete token.
            var p = new List<string> { "2", LoginClientID.ToString(), MailID };
            SendToServer(new ClientRequest(this, TokensEnum.DELETE_MAIL_TOKEN, p, "Delete mail", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// The body is wrapped in an HTML fragment before sending. Department mail ends with an
        /// empty parameter, and user mail has an extra "2" in the third position.
        /// </summary>
        internal void SendMailToDept(string TO, string subject, string message)
        {
            // For example, "hi" is sent as "<HEAD><p>hi</p></HEAD>". The message text is placed
            // inside as given.
            message = "<HEAD><p>" + message + "</p></HEAD>";
            // Username is sent as the sender, after the wrapped body.
            var p = new List<string> { "2", LoginClientID.ToString(), TO, subject, message, Username, "" };
            SendToServer(new ClientRequest(this, TokensEnum.SEND_MAIL_TO_DEP_TOKEN, p, "Send mail", LocalTokensDictionary, SID));
        }

        internal void SendMailToUN(string TO, string subject, string message)
        {
            message = "<HEAD><p>" + message + "</p></HEAD>";
            // SendMailToDept wraps the body in the same way.
            var p = new List<string> { "2", LoginClientID.ToString(), "2", TO, subject, message, Username };
            SendToServer(new ClientRequest(this, TokensEnum.SEND_MAIL_TO_UN_TOKEN, p, "Send mail", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// An unselected account (ID below 1) shows an empty list without contacting the server.
        /// When offline, the request is refused inside SendToServer, and the list is then marked
        /// empty so the page does not wait forever.
        /// </summary>
        internal void GetAccountHistory(string v1, string v2, int lastDays)
        {
            if (SelectedAccountID < 1)
            {
                VertexAppManager.Instance.HistoryPageViewModel.IsDisplayListEmpty = true;
                return;
            }
            // The third field is sent empty, and v1 and v2 follow the day count.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), "", lastDays.ToString(), v1, v2 };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ACCOUNT_HISTORY_TOKEN, p, "Get Account History", LocalTokensDictionary, SID));
            if (!IsConnectedToServer || !IsConnected)
                VertexAppManager.Instance.HistoryPageViewModel.IsDisplayListEmpty = true;
        }


        internal void GetAccountAnaltyicsHistory(int lastDays, VertexAnalyticsViewModel vertexAnalyticsViewModel)
        {
            // During a relogin nothing is sent and the view model is not called back.
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            // Unlike GetAccountHistory, both trailing fields are empty, so only lastDays is
            // varied.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), "", lastDays.ToString(), "", "" };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ACCOUNT_ANALYTICS_HISTORY_TOKEN, p, "Get Account History", LocalTokensDictionary, SID, vertexAnalyticsViewModel));
        }

        internal void GetAccountAnaltyicsHistoryInChart(int lastDays, AnalyticsViewModel analyticsviewmodel)
        {
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            // Same request as GetAccountAnaltyicsHistory. Only the view model that is called back
            // differs.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), "", lastDays.ToString(), "", "" };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ACCOUNT_ANALYTICS_HISTORY_TOKEN, p, "Get Account History", LocalTokensDictionary, SID, analyticsviewmodel));
        }

        /// <summary>
        /// With getHalfTick, two requests are queued: chart data first, then half tick. The view
        /// model is attached only to the second request, so its callback fires once, after both
        /// replies. When offline, the callback is invoked at once so the chart stops waiting.
        /// </summary>
        internal void GetChartHistory(long symbolid, int period, string fromdate, string todate, ViewsModels.WebChartViewModel webchartviewmodel, bool getHalfTick)
        {
            // During a relogin nothing is sent, and the chart view model is not called back
            // either.
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            var p = new List<string> { symbolid.ToString(), period.ToString(), fromdate, todate };
            if (getHalfTick)
            {
                SendToServer(new ClientRequest(this, TokensEnum.GET_CHART_DATA_TOKEN, p, "Get Chart History", LocalTokensDictionary, SID));
                // The half-tick request reuses the symbol and period but sends only the end date.
                p = new List<string> { symbolid.ToString(), period.ToString(), todate };
                SendToServer(new ClientRequest(this, TokensEnum.GET_SYMBOL_HALF_TICK_TOKEN, p, "Requesting symbol half tick", LocalTokensDictionary, SID, webchartviewmodel));
            }
            else
            {
                SendToServer(new ClientRequest(this, TokensEnum.GET_CHART_DATA_TOKEN, p, "Get Chart History", LocalTokensDictionary, SID, webchartviewmodel));
            }

            if (!IsConnectedToServer || !IsConnected)
            {
                if (webchartviewmodel != null)
                    webchartviewmodel.OnCallBack();
            }

        }
        internal void GetHalfTick(long symbolid, int period, string todate, ViewsModels.WebChartViewModel webchartviewmodel)
        {
            // During a relogin nothing is sent and the view model is not called back.
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            var p = new List<string> { symbolid.ToString(), period.ToString(), todate };
            // The view model is attached, so its OnCallBack runs after this reply.
            SendToServer(new ClientRequest(this, TokensEnum.GET_SYMBOL_HALF_TICK_TOKEN, p, "Requesting symbol half tick", LocalTokensDictionary, SID, webchartviewmodel));

            // SendToServer has already refused the request when offline, so the callback here is
            // the only one the chart receives.
            if (!IsConnectedToServer || !IsConnected)
            {
                if (webchartviewmodel != null)
                    webchartviewmodel.OnCallBack();
            }

        }
        /// <summary>
        /// Fixed scroll-history request: period "4", a far-future start date and a count of "20"
        /// are sent as literals.
        /// </summary>
        internal void GetChartHistory(long symbolid)
        {
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            var p = new List<string> { symbolid.ToString(), "4", "01/01/5555 00:00", "20" };
            SendToServer(new ClientRequest(this, TokensEnum.GET_SYMBOL_HISTORY_SCROLL_TOKEN, p, "Requesting symbol scroll history", LocalTokensDictionary, SID));
        }

        internal void getAccounts()
        {
            // Asks for the accounts of the logged-in client, not of the selected one.
            var p = new List<string> { LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ACCOUNTS_TOKEN, p, "Get Accounts", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Departments are fetched once per buffer lifetime. A non-empty buffer suppresses the
        /// request.
        /// </summary>
        internal void getDepartments()
        {
            if (VertexAppManager.Instance.DataBuffer.DepartmentsBuffer.Count > 0)
                return;

            // Departments are keyed by the login client ID.
            var p = new List<string> { LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_DEPARTMENTS_TOKEN, p, "Get Departments", LocalTokensDictionary, SID));
        }

        internal void SubmitOTP(string OTP)
        {
            // Only the code is sent, with the session ID carried by the ClientRequest.
            var p = new List<string> { OTP };
            SendToServer(new ClientRequest(this, TokensEnum.SUBMIT_OTP_TOKEN, p, "Submit OTP", LocalTokensDictionary, SID));
        }

        internal void ResendOTP()
        {
            // The login client ID identifies whose code is to be sent again.
            var p = new List<string> { LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.SEND_OTP, p, "resend OTP", LocalTokensDictionary, SID));
        }

        internal void getClients()
        {
            // Clients are listed for the logged-in client.
            var p = new List<string> { LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_CLIENTS_TOKEN, p, "Get Clients", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Places an SL/TP order after the client-side checks. The lot size must be an exact
        /// multiple of the symbol's minimum deal. For example, with a minimum of 0.1, lots 0.3
        /// passes and 0.25 is rejected. The symbol must be present in SymbolsBuffer, because a
        /// missing entry leaves symbol null.
        /// </summary>
        internal void NewManageSLTP(string key, string symID, string lots, string TP, string SL, string LastQuoteTime  )
        {
            // The read-only and locked checks come first. Each refusal shows a toast, writes the
            // journal and hides the loading dialog before returning.
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            // CurrentAccount must already be set, as it is after SelectAccount.
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(symID), out MWSymbol symbol);
            // The remainder is computed in decimal, so 0.3 % 0.1 is exactly 0. A value that is not
            // numeric throws FormatException from decimal.Parse.
            if (decimal.Parse(lots) % symbol.MinAmountPerDeal != 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // SL is sent before TP, the reverse of the argument order. The data buffer's last tick
            // time and the caller's quote time are both sent.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), key, symID, lots, SL, TP, "2", LoginClientID.ToString(), "0", VertexAppManager.Instance.DataBuffer.LastTickTime, LastQuoteTime, "" };
            SendToServer(new ClientRequest(this, TokensEnum.NEW_SL_TP_TOKEN, p, "new SLTP order", LocalTokensDictionary, SID));
            
        }

        internal void UpdateManageSLTP(string key, string symID, string lots, string TP, string SL, string LastQuoteTime)
        {
            // During a relogin this returns without any message, unlike NewManageSLTP.
            if (VertexAppManager.Instance.DataBuffer.Relogging)
                return;

            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            // The same lot-multiple rule as NewManageSLTP applies. For example, with a minimum of
            // 0.1, lots 0.3 passes and 0.25 is refused.
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(symID), out MWSymbol symbol);
            if (decimal.Parse(lots) % symbol.MinAmountPerDeal != 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // The parameter order differs from NewManageSLTP: here "0" comes before SL and TP, and
            // "2" follows them.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), key, symID, lots, "0", SL, TP, "2", LoginClientID.ToString(), VertexAppManager.Instance.DataBuffer.LastTickTime, LastQuoteTime, "" };
            SendToServer(new ClientRequest(this, TokensEnum.UPDATE_SL_TP_ORDER_TOKEN, p, "Update SLTP order", LocalTokensDictionary, SID));
        }
                
        /// <summary>
        /// Closes all or part of one position. The amount must be a multiple of the symbol's
        /// minimum and lie within [MinAmountPerDeal, MaxAmountPerDeal].
        /// </summary>
        internal void CloseOrder(long selectedAccount, string amount, long key, string TransTag = "")
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            // Margin accounts report free margin. Other accounts report balance plus credit minus
            // required margin. For example, 1000 + 200 - 300 = 900.
            decimal balance;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                balance = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            }
            else
            {
                balance = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit
                               - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
            }

            // The position is looked up in the local buffer by ticket, and an unknown ticket is
            // refused without contacting the server.
            var pos = VertexAppManager.Instance.DataBuffer.GetOpenPosition(key);

            if (pos == null)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidTicketID"), true);
                App.SaveInJournal(string.Format("Invalid Ticket ID for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            // For example, with a minimum of 0.5, an amount of 1.5 passes and 1.2 is refused.
            if (decimal.Parse(amount) % pos.PosSymbol.MinAmountPerDeal !=  0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            // With a minimum of 0.5 and a maximum of 10, an amount of 12 is a multiple but is
            // still refused by this range check.
            if (decimal.Parse(amount) > pos.PosSymbol.MaxAmountPerDeal || decimal.Parse(amount) < pos.PosSymbol.MinAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            // Sends both the position's current price and the reference symbol's ask and bid with
            // spread. The server receives the client's view of prices at request time.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), key.ToString(), pos.SymbolId.ToString(), pos.CurrentPrice.ToString(), pos.PosSymbol.ReferenceSymbol.AskWithSpread.ToString(), amount, LoginClientID.ToString(), balance.ToString(), "0", VertexAppManager.Instance.DataBuffer.LastTickTime, pos.PosSymbol.LastQuoteTime, TransTag , pos.PosSymbol.ReferenceSymbol.BidWithSpread.ToString()};
            SendToServer(new ClientRequest(this, TokensEnum.CLOSE_POS_ORDER_TOKEN, p, "Close Position", LocalTokensDictionary, SID));
            
        }

        /// <summary>
        /// Bulk close. Ticket, symbol, price and lot values arrive already joined by the caller and
        /// are passed through unchecked here. Only the read-only and locked checks apply.
        /// </summary>
        internal void CloseSelectedOrders(string TicketIds, string SymbIds, string prices, string RefAskPrcies, string Lots, string lastQuoteTime, string transTag, string RefBidPrcies)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                // The trade page's busy indicator is cleared only when this call is for the
                // selection that page is showing.
                if (TicketIds == VertexAppManager.Instance.TradeViewModel.TicketIDs)
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"),true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                if (TicketIds == VertexAppManager.Instance.TradeViewModel.TicketIDs)
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"),true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // The balance is computed the same way as in CloseOrder, from the current account
            // summary.
            decimal balance;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                balance = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            }
            else
            {
                balance = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit
                               - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
            }
            // The joined ticket, symbol, price and lot strings fill the same slots that CloseOrder
            // fills with single values, under the same close token.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), TicketIds, SymbIds, prices, RefAskPrcies, Lots, LoginClientID.ToString(), balance.ToString(), "0", VertexAppManager.Instance.DataBuffer.LastTickTime, lastQuoteTime, transTag , RefBidPrcies};
            SendToServer(new ClientRequest(this, TokensEnum.CLOSE_POS_ORDER_TOKEN, p, "Close Position", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Limit and managed (SL/TP) cancellations share one busy indicator. A refusal clears this
        /// selection, but hides the indicator only when the other selection is also empty.
        /// </summary>
        internal void CancelSelectedLimits(string TicketIds)
        {
            // The orders busy indicator is shown before the checks, so that a refusal can decide
            // whether to hide it again.
            VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = true;
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs = "";
                // The indicator is hidden only when no SL/TP cancellation is selected, because
                // both kinds of cancellation share it.
                if(VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs == "")
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs = "";
                if (VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs == "")
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // The indicator is set again before sending. It stays visible until something outside
            // this method hides it after the reply.
            VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = true;
            // The ticket IDs go in third place, followed by the literal "2", the login client, "0"
            // and an empty field.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), TicketIds, "2", LoginClientID.ToString(), "0", ""};
            SendToServer(new ClientRequest(this, TokensEnum.DELETE_LIMIT_ORDER_TOKEN, p, "Delete stop order", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Mirror of CancelSelectedLimits for SL/TP orders. It clears SelectedManagedIDs and checks
        /// SelectedOrderIDs, and it sends DELETE_SL_TP_ORDER_TOKEN.
        /// </summary>
        internal void CancelSelectedManages(string TicketIds)
        {
            VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = true;
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs = "";
                if (VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs == "")
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                VertexAppManager.Instance.TradeViewModel.SelectedManagedIDs = "";
                if (VertexAppManager.Instance.TradeViewModel.SelectedOrderIDs == "")
                    VertexAppManager.Instance.TradeViewModel.BusyIndicatorOrdersVisible = false;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            
            // Same parameter layout as CancelSelectedLimits, under the SL/TP delete token.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), TicketIds, "2", LoginClientID.ToString(), "0", "" };
            SendToServer(new ClientRequest(this, TokensEnum.DELETE_SL_TP_ORDER_TOKEN, p, "Delete stop order", LocalTokensDictionary, SID));
        }

        internal void GetSymbols()
        {
            // The client ID comes from the data buffer's SelectedClient, not from
            // SelectedClientID.
            var p = new List<string> { VertexAppManager.Instance.DataBuffer.SelectedClient.ToString(), "CLIENT", LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ALL_SYMBOLS_TOKEN, p, "Get Symbols", LocalTokensDictionary, SID ));
        }
        internal void RefreshIsUsed(string ClientID)
        {
            // Same layout as GetSymbols, but with a client ID given by the caller and the refresh
            // token. SelectAccount passes SelectedClientID.
            var p = new List<string> { ClientID, "CLIENT", LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.REFRESH_IS_USED_TOKEN, p, "Get Symbols", LocalTokensDictionary, SID ));
            // SendToServer has already refused and shown the offline toast. This check only ends
            // the account-loading state that SelectAccount started.
            if (!IsConnected || !IsConnectedToServer)
            {
                VertexAppManager.Instance.DataBuffer.isLoadingAccount = false;
                return;
            }
        }

        /// <summary>
        /// Market sell. Beyond the shared checks, it refuses close-only, buy-only and fixing
        /// symbols. Direction is sent as "-1", so the BuySell argument is not used.
        /// </summary>
        internal void newSellOrder(long SymID, int BuySell, decimal lots, decimal Price, decimal EffMargin, string LastTickTime, string ClientLastQuoteTime, string TransTag, string Comment, string delveryItem, long ticket, long DealerDeptID, string ClientFullName, string ParentName)
        {   
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);           
            // The symbol must be in SymbolsBuffer, because TryGetValue leaves symbol null on a
            // miss. Symbol checks run before the account checks here, the reverse of NewBuyOrder.
            if (symbol.JustClose)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SymbolJustClose"), true);
                App.SaveInJournal(string.Format("Cannot place new trade, Symbol is just Close only mode for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (symbol.BuyOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("BuyOnly"), true);
                App.SaveInJournal(string.Format("Cannot place sell position, Symbol is on buy only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            // Fixing symbols are refused for sells. NewBuyOrder instead redirects them to
            // NewFixedOrder.
            if (symbol.TradingType == MWSymbol.TrdaingTypeEnum.Fixing)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("FixingOnly"), true);
                App.SaveInJournal(string.Format("Cannot place sell position, Symbol is on Fixing only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // A symbol that is not visible cannot be traded.
            if (!symbol.IsVisible)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("UnableTradeSymbol"), true);
                App.SaveInJournal(string.Format("Unable to trade on this symbols for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            
            // lots is already a decimal here, so no parsing is involved. For example, with a
            // minimum of 0.01, 1.25 passes and 1.255 is refused.
            if (lots % symbol.MinAmountPerDeal != 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }

            // Field order is client, account, symbol, direction, lots, price, login client,
            // margin, tick time, quote time, tag, comment, delivery item, ticket, dealer
            // department, client name and parent name.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), "-1", lots.ToString(), Price.ToString(), LoginClientID.ToString(), EffMargin.ToString(), LastTickTime, ClientLastQuoteTime, TransTag, Comment, delveryItem, ticket.ToString(), DealerDeptID.ToString(), ClientFullName, ParentName };
            SendToServer(new ClientRequest(this, TokensEnum.NEW_ORDER_TOKEN, p, "New Order", LocalTokensDictionary, SID));
         }

        /// <summary>
        /// Market buy, sent with direction "1". A symbol with fixing trading type is redirected to
        /// NewFixedOrder at the current ask with spread, and the TransTag, delivery item and ticket
        /// arguments are dropped on that path.
        /// </summary>
        internal void NewBuyOrder(long SymID, int BuySell, decimal lots, decimal Price, decimal EffMargin, string LastTickTime, string ClientLastQuoteTime, string TransTag, string Comment, string delveryItem, long ticket, long DealerDeptID, string ClientFullName, string ParentName)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // The symbol must be present in SymbolsBuffer, as in newSellOrder.
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                App.SaveInJournal(string.Format("Cannot place new trade, Symbol is just Close only mode for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            // The lot-multiple and visibility checks run before the fixing redirect, so
            // NewFixedOrder repeats them.
            if (lots % symbol.MinAmountPerDeal != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            if (!symbol.IsVisible)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("UnableTradeSymbol"), true);
                App.SaveInJournal(string.Format("Unable to trade on this symbols for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            if (symbol.TradingType == MWSymbol.TrdaingTypeEnum.Fixing)
            {
                // The redirect passes -1 as dealer department and empty names. It uses the
                // symbol's own ask price, last tick time and quote time instead of the arguments.
                VertexAppManager.Instance.ClientService.NewFixedOrder(symbol.Id, lots, symbol.AskWithSpread, EffMargin, VertexAppManager.Instance.DataBuffer.LastTickTime, symbol.LastQuoteTime, Comment, -1,"", "");
                return;
            }
              // Same layout as newSellOrder, with direction "1".
              var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), "1", lots.ToString(), Price.ToString(), LoginClientID.ToString(), EffMargin.ToString(), LastTickTime, ClientLastQuoteTime, TransTag, Comment, delveryItem, ticket.ToString(), DealerDeptID.ToString(), ClientFullName, ParentName };
              SendToServer(new ClientRequest(this, TokensEnum.NEW_ORDER_TOKEN, p, "New Order", LocalTokensDictionary, SID));
            
        }

        internal void NewFixedOrder(long SymID, decimal lots, decimal Price, decimal EffMargin, string LastTickTime, string ClientLastQuoteTime, string Comment, long DealerDeptID, string ClientFullName, string ParentName)
        {
            // Refusals here only show a toast and write nothing to the journal.
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                return;
            }

            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            // Same lot-multiple rule as the market orders.
            if (lots % symbol.MinAmountPerDeal != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }
            if (!symbol.IsVisible)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("UnableTradeSymbol"), true);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                return;
            }

            // There is no direction field, and the list ends with the literal "2".
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), lots.ToString(), Price.ToString(), LoginClientID.ToString(), EffMargin.ToString(), LastTickTime, ClientLastQuoteTime, Comment,"2"};
            SendToServer(new ClientRequest(this, TokensEnum.NEW_FIXED_ORDER_TOKEN, p, "New Fix", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Delivery order. It carries the isFixed flag and main ticket after the common
        /// market-order fields. No lot-multiple or visibility check is made here.
        /// </summary>
        internal void SendDeliveryOrder(long SymID, int BuySell, decimal lots, decimal Price, decimal EffMargin, string LastTickTime, string ClientLastQuoteTime, string TransTag, string Comment, string delveryItem, long ticket, long DealerDeptID, string ClientFullName, string ParentName, int isFixed, long MainTicket)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                return;
            }

            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            // The JustClose refusal returns after the toast only.
            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                return;
            }

            // Same fields as NewDeliveryOrder plus isFixed and MainTicket, sent under
            // SENT_DELIVERY_TOKEN.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), "1", lots.ToString(), Price.ToString(), LoginClientID.ToString(), EffMargin.ToString(), LastTickTime, ClientLastQuoteTime, TransTag, Comment, delveryItem, ticket.ToString(), DealerDeptID.ToString(), ClientFullName, ParentName,isFixed.ToString(),MainTicket.ToString() };         
            SendToServer(new ClientRequest(this, TokensEnum.SENT_DELIVERY_TOKEN, p, "New Order", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Buy market order for delivery symbols. It sends direction "1" under NEW_ORDER_TOKEN,
        /// without the lot-multiple or visibility checks that NewBuyOrder applies.
        /// </summary>
        internal void NewDeliveryOrder(long SymID, int BuySell, decimal lots, decimal Price, decimal EffMargin, string LastTickTime, string ClientLastQuoteTime, string TransTag, string Comment, string delveryItem, long ticket, long DealerDeptID, string ClientFullName, string ParentName)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                App.SaveInJournal(string.Format("Cannot place new trade, Symbol is just Close only mode for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), "1", lots.ToString(), Price.ToString(), LoginClientID.ToString(), EffMargin.ToString(), LastTickTime, ClientLastQuoteTime, TransTag, Comment, delveryItem, ticket.ToString(), DealerDeptID.ToString(), ClientFullName, ParentName };
            SendToServer(new ClientRequest(this, TokensEnum.NEW_ORDER_TOKEN, p, "New Order", LocalTokensDictionary, SID));

        }

        internal void GetDeliveryItems(long SymId)
        {
            // Asks for one symbol's delivery items. GetAllSymbolsDelivryItems2 calls it for each
            // delivery symbol.
            var p = new List<string> { SymId.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_DELIVERY_ITEMS_TOKEN, p, "Get Delivery Items", LocalTokensDictionary, SID));            
        }

        internal void GetSymbolDeliveryItems(long SymId)
        {
            // Same single-ID layout as GetDeliveryItems, under GET_SYM_DEL_ITEM.
            var p = new List<string> { SymId.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_SYM_DEL_ITEM, p, "Get Symbol Delivery Items", LocalTokensDictionary, SID));
        }

        internal void GetALLDeliveryItems()
        {
            var p = new List<string> { };
            // Sent with an empty list, and used by GetAllSymbolsDelivryItems.
            SendToServer(new ClientRequest(this, TokensEnum.GET_ALL_DELIVERY_ITEM, p, "Get all Delivery Items", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Both passwords are sent as plain parameters, in the same token stream as every other
        /// request.
        /// </summary>
        internal void ChangePassword(string OldPW, string NewPW)
        {
            var p = new List<string> { "CLIENT", LoginClientID.ToString(), OldPW, NewPW };
            SendToServer(new ClientRequest(this, TokensEnum.CHANGE_PASSWORD_TOKEN, p, "Change Password", LocalTokensDictionary, SID));                           
        }

        internal void AcceptTerms()
        {
            // Only the login client ID is sent.
            var p = new List<string> {  LoginClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.ACCEPT_TERMS_TOKEN, p, "Accept risk warning terms", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Limit or stop order. On a buy-only symbol, BuySell values -1 and -2 are treated as sells
        /// and refused. Other values pass.
        /// </summary>
        internal void newLimitOrder(long SymID, int BuySell, string lots, string Price, string SL, string TP, string LastTickTime, string lastQuoteTime, string TransTag, string Comment)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            // The lots text is parsed for the check but sent as the caller's string. For example,
            // with a minimum of 0.1, "0.3" passes.
            if (decimal.Parse(lots) % symbol.MinAmountPerDeal != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (symbol.JustClose)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                App.SaveInJournal(string.Format("Cannot place new trade, Symbol is just Close only mode for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (symbol.BuyOnly)
            {
                // For example, BuySell -2 on a buy-only symbol is refused, while 2 is sent.
                if (BuySell == -1 || BuySell == -2)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("BuyOnly"), true);
                    App.SaveInJournal(string.Format("Cannot place sell position, Symbol is on buy only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    return;
                }
            }
            // BuySell is sent after the price as given, followed by SL, TP, the literal "2", the
            // login client and "0".
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymID.ToString(), lots, Price, BuySell.ToString(), SL, TP, "2", LoginClientID.ToString(), "0", LastTickTime, lastQuoteTime, TransTag, Comment };
            SendToServer(new ClientRequest(this, TokensEnum.NEW_LIMIT_ORDER_TOKEN, p, "New Limit Order", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Lots come after SL, TP and the login client in this token's parameter order, not next to
        /// the price as in newLimitOrder.
        /// </summary>
        internal void UpdateLimitOrder(long SymID, long orderID, long BuySell, string lots, string Price, string SL, string TP, string LastTickTime, string lastQuoteTime, string TransTag, string Comment)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymID, out MWSymbol symbol);
            // Same lot-multiple rule as newLimitOrder. Here BuySell is a long, but the same -1 and
            // -2 values are refused below.
            if (decimal.Parse(lots) % symbol.MinAmountPerDeal != 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                App.SaveInJournal(string.Format("Cannot place order, invalid Amount for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (symbol.JustClose)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("JustClose"), true);
                App.SaveInJournal(string.Format("Cannot place new trade, Symbol is just Close only mode for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (symbol.BuyOnly)
            {
                // BuySell is only checked here. The request below sends the literal "0" in its
                // place.
                if (BuySell == -1 || BuySell == -2)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("BuyOnly"), true);
                    App.SaveInJournal(string.Format("Cannot place sell position, Symbol is on buy only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    return;
                }
            }
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), orderID.ToString(), SymID.ToString(), Price, "0", SL, TP, "2", LoginClientID.ToString(), lots, LastTickTime, lastQuoteTime, TransTag, Comment };
            SendToServer(new ClientRequest(this, TokensEnum.UPDATE_LIMIT_ORDER_TOKEN, p, "Update Limit order", LocalTokensDictionary, SID));
        }

        internal void AcceptRequotedOrder(string OrderID, string oldPrice, string NewPrice)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // The selected client ID is sent twice, in the first and last positions. The old price
            // is taken as an argument but not sent.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), OrderID, NewPrice, SelectedClientID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.ACCEPT_ORDER_TOKEN, p, "Accept Order", LocalTokensDictionary, SID));
        }

        internal void RejectRequotedOrder(string OrderID)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            // Only client, account and order ID are sent to reject a requote.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), OrderID };
            SendToServer(new ClientRequest(this, TokensEnum.REJECT_ORDER_TOKEN, p, "Reject Order", LocalTokensDictionary, SID));
        }

        internal void CloseByHedge(string Ticket1ID, string Ticket2ID, string lots, decimal RefAskPrice, decimal RefBidPrice)
        {
            if (VertexAppManager.Instance.DataBuffer.ReadOnly)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("ClientReadOnly"), true);
                App.SaveInJournal(string.Format("Client is Read Only for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.isLocked)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsLocked"), true);
                App.SaveInJournal(string.Format("Account is locked, Please contact your Administrator for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                return;
            }
            
                // Ticket IDs and lots are sent as the caller gives them. Only the reference ask
                // and bid are formatted here, with decimal.ToString.
                var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), Ticket1ID, Ticket2ID, lots, RefAskPrice.ToString(), "2", LoginClientID.ToString(), "0", RefBidPrice.ToString() };
                SendToServer(new ClientRequest(this, TokensEnum.CLOSE_HEDGE_TOKEN, p, "Close By Hedge", LocalTokensDictionary, SID));
            
        }

        internal void GetAccountSummary()
        {
            // Asks for the summary of the selected client and account.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_SUMMARIES_TOKEN, p, "Get Summary", LocalTokensDictionary, SID));
        }

        /// <summary>
        /// Login request. Any queued requests from a previous session are discarded first. SID is 0
        /// because no session ID exists before login. The last parameter identifies the platform:
        /// "2" for iOS, "3" for Android and "1" for anything else.
        /// </summary>
        private async void SendAuthentication()
        {            
            // From this point pushes are ignored until something clears IsBusy after login.
            IsBusy = true;
            // The queue is emptied and then replaced by a new instance, so nothing from an earlier
            // session is sent after login.
            Queue.Clear();
            this.Queue = new Queue<ClientRequest>();
            List<string> p;
            if (Device.RuntimePlatform == Device.iOS)
            {
                p = new List<string> { Username, Password, "CLIENT-L", WLID, FCMToken, "2" };
            }
            else
            if (Device.RuntimePlatform == Device.Android)
            {
                p = new List<string> { Username, Password, "CLIENT-L", WLID, FCMToken, "3" };
            }
            else
            {
                p = new List<string> { Username, Password, "CLIENT-L", WLID, FCMToken, "1" };
            }
            // IsConnectedToServer is still false at this point, so SendToServer lets this token
            // through because it is the login token.
            SendToServer(new ClientRequest(this, TokensEnum.LOGIN_TOKEN, p, "Authentication", LocalTokensDictionary, 0));           
        }

        /// <summary>
        /// Resets every piece of request and reply state to its pre-login value before closing the
        /// socket. A stale IsWaiting or table-mode flag would otherwise block or corrupt the next
        /// session. The IDs are reset to -1 or 0 so that account-dependent requests see no
        /// selection.
        /// </summary>
        public void Logout()
        {
            try
            {
                Queue.Clear();
                // IsWaiting must be false, or the first request of the next session would be
                // queued and never sent.
                this.IsWaiting = false;
                this.ReceiveTableMode = false;
                this.IsConnectedToServer = false;
                this.ResultCount = 0;
                this.WaitingResultCount = 0;
                this.vBuffer = "";
                // -1 and 0 make account-dependent requests see no selection until SelectAccount
                // runs again.
                this.LoginClientID = -1;
                this.SelectedAccountID = 0;
                this.SelectedClientID = -1;
                this.CurrentClientRequest = null;
                // Closes the socket only after the state is reset, so a late callback finds a
                // clean session.
                this.Disconnect();
                // Forces a full blocking collection after the session state is dropped.
                GC.Collect(2, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {

                // Any exception during logout is reported and not rethrown, so callers such as
                // OnError's reconnect go on to ChangeLogin.
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends the next queued request after a reply has been handled. When offline, the queue is
        /// left intact and nothing is sent. A failed send has already removed the request from the
        /// queue and leaves IsWaiting false, so that request is lost.
        /// </summary>
        void SendToServer()
        {
            if (Queue.Count > 0)
            {
                // While a reply is awaited the queue waits. The next completed reply calls this
                // method again.
                if (!IsWaiting)
                {
                    if (!IsConnectedToServer || !IsConnected)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("YouAreCurrentlyOffline"), true, true);
                        App.SaveInJournal(string.Format("You are currently offline for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // Exactly one request is taken per call, so a queue of three needs three
                    // replies to empty.
                    this.CurrentClientRequest = Queue.Dequeue();

                    if (CurrentClientRequest == null)
                        return;
                    // Waiting is set before the send: the reply is read on another thread and may
                    // arrive before Send returns.
                    this.IsWaiting = true;
                    if (CurrentClientRequest.Send())
                    {                        
                        // WaitingResult marks the request itself as sent and awaiting its reply.
                        this.CurrentClientRequest.WaitingResult = true;
                    }
                    else
                    {
                        // On failure IsWaiting is cleared so that a later SendToServer call can
                        // send.
                        this.IsWaiting = false;
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("YouAreCurrentlyOffline"), true, true);
                        App.SaveInJournal(string.Format("You are currently offline for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        /// <summary>
        /// Sends at once when nothing is queued or awaiting a reply, and otherwise queues. Only the
        /// login token may pass while not logged in, because IsConnectedToServer is false until
        /// authentication succeeds.
        /// </summary>
        public void SendToServer(ClientRequest ClientRequest)
        {                                   
            if (!IsConnectedToServer || !IsConnected)
            {
                if (ClientRequest.VFXToken.TokenID != TokensEnum.LOGIN_TOKEN)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("YouAreCurrentlyOffline"), true, true);
                    App.SaveInJournal(string.Format("You are currently offline for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    return;
                }
            }
            // A request goes out at once only when the queue is empty and nothing is awaited, so
            // queued requests keep their order.
            if (Queue.Count == 0 && !IsWaiting)
            {
                this.CurrentClientRequest = ClientRequest;
                this.IsWaiting = true;
                // IsWaiting is set before Send, as in the parameterless overload, because the
                // reply may arrive before Send returns.
                if (ClientRequest.Send())
                {
                    ClientRequest.WaitingResult = true;
                }
                else
                {
                    this.IsWaiting = false;
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("YouAreCurrentlyOffline"), true, true);
                    App.SaveInJournal(string.Format("You are currently offline for {0}: {1}", VertexAppManager.Instance.LoginViewModel.UserInfo.Username, VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID));
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                // The queued request is sent by the parameterless SendToServer once the earlier
                // replies have been handled.
                Queue.Enqueue(ClientRequest);
            }
        }


        /// <summary>
        /// The token key is everything before TKN_END, for example "ABCs?&lt;…" gives "ABC".
        /// </summary>
        string GetTokenString(string cmd, int pFrom)
        {
            // pFrom is the index of TKN_END, so the key excludes the marker itself.
            return cmd.Substring(0, pFrom);

        }
        /// <summary>
        /// Routes one row. Rows without TKN_END, including the empty tail piece from OnReceived,
        /// are ignored. An unknown token is logged and dropped.
        /// </summary>
        public void GenerateServerMessage(string CommandString)
        {
            string TokenKey;
            VFXToken vt = null;
            // The first TKN_END in the row is used, so the key cannot contain that text.
            int TokePos = CommandString.IndexOf(TKN_END);
            if (TokePos == -1) return;
            TokenKey = GetTokenString(CommandString, TokePos);
            // TryGetValue leaves vt null on a miss, which leads to the log line below.
            LocalTokensDictionary.TryGetValue(TokenKey, out vt);
            if (vt != null)
            {
                // Only the text after the first ParamSep is passed on. A row with no ParamSep
                // gives an empty parameter string.
                this.ReceiveFromServer(vt, GetParametersString(CommandString));
            }
            else
            {
                Console.WriteLine("Token not defined " + TokenKey);
            }
        }

        /// <summary>
        /// Handles the reply protocol. RESULT_COUNT_TOKEN announces N rows. Each following
        /// RESULT_TOKEN adds its second field, and the Nth row dispatches the whole table to the
        /// current request's response type. A RESULT_TOKEN outside table mode is a single-row
        /// reply. Parameters split on ParamSep, so "a G)_ b" becomes ["a", "b"].
        /// </summary>
        public void ReceiveFromServer(VFXToken VFXToken, string ParametersString)
        {
            try
            {

                List<string> parms;
                // An empty string gives an empty list. Split on an empty string would instead give
                // one empty field.
                if (String.IsNullOrEmpty(ParametersString))
                {
                    parms = new List<string>();
                }
                else
                {
                    parms = new List<string>(ParametersString.Split(new string[] { ParamSep }, System.StringSplitOptions.None));
                }
                if (VFXToken.TokenID == TokensEnum.RESULT_TOKEN)
                {
                    if (this.ReceiveTableMode)
                    {
                        // Table rows carry their data in field 1, so a row with fewer than two
                        // fields throws and is swallowed by the catch below.
                        this.ResultList.Add(parms[1]);
                        // For example, after a count of 3 the counter goes 2, 1, 0, and the third
                        // row dispatches the table.
                        this.WaitingResultCount -= 1;
                        if (this.WaitingResultCount == 0)
                        {

                            this.ReceiveTableMode = false;
                            // The handler type comes from the request being answered, not from the
                            // RESULT token, so every table reply is handled by its request's own
                            // class.
                            var Result = Activator.CreateInstance(this.CurrentClientRequest.VFXToken.ResponseType) as ServerMessages.ServerResult;
                            // IsWaiting is cleared before DoAction. A request sent from inside the
                            // handler therefore goes straight out, and the drain call below then
                            // finds IsWaiting set and sends nothing more.
                            this.IsWaiting = false;
                            Result.DoAction(this.ResultList);
                            // A request without a view model has no callback.
                            this.CurrentClientRequest.ViewModel?.OnCallBack();
                            SendToServer();

                        }

                    }
                    else
                    {

                        // A single-row reply is handled with its full parameter list, not with
                        // ResultList.
                        var Result = Activator.CreateInstance(this.CurrentClientRequest.VFXToken.ResponseType) as ServerMessages.ServerResult;
                        this.IsWaiting = false;
                        Result.DoAction(parms);
                        this.CurrentClientRequest.ViewModel?.OnCallBack();
                        SendToServer();

                    }
                }
                else
                    if (VFXToken.TokenID == TokensEnum.RESULT_COUNT_TOKEN)
                {
                    // A new count starts a fresh table, so any rows of an unfinished earlier table
                    // are dropped.
                    this.ResultList.Clear();
                    // With a count of 0, no RESULT row can bring the counter to zero, because the
                    // first decrement gives -1. A count that is not numeric throws, and the catch
                    // sends the queue on.
                    this.ResultCount = long.Parse(parms[0]);
                    this.WaitingResultCount = long.Parse(parms[0]);
                    this.ReceiveTableMode = true;


                }
                else
                        if (VFXToken.TokenID == TokensEnum.NO_ROWS_TOKEN)
                {
                    this.ResultList.Clear();
                    // The handler receives this row's own parameters. ResultList has just been
                    // cleared.
                    var Result = Activator.CreateInstance(this.CurrentClientRequest.VFXToken.ResponseType) as ServerMessages.ServerResult;
                    this.IsWaiting = false;
                    Result.DoAction(parms);
                    this.CurrentClientRequest.ViewModel?.OnCallBack();
                    SendToServer();
                }
                else
                    if (VFXToken.TokenID == TokensEnum.ROUT_SERVER_TOKEN)
                {
                    // The routing handler is built from the token's own entry, and the awaited
                    // request stays outstanding.
                    var Result = Activator.CreateInstance(VFXToken.ResponseType) as ServerMessages.ServerResult;                  
                    Result.DoAction(parms);                    
                }
                else
                {

                    // Server pushes are ignored while busy, for example during login or reconnect.
                    if (IsBusy)
                        return;                    

                    // Pushes are handled by the type listed for their own token and do not touch
                    // IsWaiting or the queue.
                    var Result = Activator.CreateInstance(VFXToken.ResponseType) as ServerMessages.ServerResult;
                    Result.DoAction(parms);
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                // A reply whose handler threw has already cleared IsWaiting, so the queued
                // requests are sent on; while a reply is still awaited this sends nothing.
                SendToServer();
            }
        }
        /// <summary>
        /// Builds a short log description from the first parameter only, for example "P01=(value)".
        /// Index 1 of a login request, the password, is never included.
        /// </summary>
        public string BuildProcessDescription(string ParametersString, VFXToken Token)
        {

            List<string> parms;
            string s1 = "";            
            // For example, the parameters "a G)_b" give "P01=(a)".
            parms = new List<string>(ParametersString.Split(new string[] { ParamSep }, System.StringSplitOptions.None));
            for (int i = 0; i <= parms.Count - 1; i++)
            {
                if (!(Token.TokenID == TokensEnum.LOGIN_TOKEN && i == 1))
                {
                    if (i == 0)
                    {
                        // The label is "P", then the index 0, then the literal 1, which is why the
                        // first parameter appears as P01.
                        s1 = s1 + "P" + i.ToString() + (1).ToString() + "=(" + parms[i] + ")";
                    }
                }
            }
            return s1;
        }
        /// <summary>
        /// Returns the text between the first ParamSep and the row end. For example, "TKs?&lt;G)_x
        /// G)_y+3!" gives "x G)_y". A row with no ParamSep or no row end yields "".
        /// </summary>
        private string GetParametersString(string cmd)
        {

            int posP = cmd.IndexOf(ParamSep);
            // The first row end is used, so only the text up to it is returned.
            int posR = cmd.IndexOf(m_SROWEND);
            if (posP > -1)
            {
                if (posR > -1)
                {
                    // posP + 3 skips the three-character separator, and the length runs up to the
                    // row end.
                    return cmd.Substring(posP + 3, posR - (posP + 3));
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        public void CreateAlert(string SymId, string Condition, string Price, int alertType)
        {
            // Field order is client, account, symbol, condition, price and alert type.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), SymId, Condition, Price , alertType.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.NEW_ALERT_TOKEN, p, "New Alert", LocalTokensDictionary, SID));
        }

        public void UpdateAlert(string ID, string SymId, string Condition, string Price, int AlertType)
        {
            // An update adds the alert ID after the account and the literal "1" before the type.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), ID, SymId, Condition, Price , "1", AlertType.ToString()};
            SendToServer(new ClientRequest(this, TokensEnum.UPDATE_ALERT_TOKEN, p, "Update Alert", LocalTokensDictionary, SID));
        }

        public void DeleteAlert(string ID, string Condition,string alertType)
        {
            // Delete sends the type before the condition, the reverse of the argument order.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString(), ID, alertType, Condition };
            SendToServer(new ClientRequest(this, TokensEnum.DELETE_ALERT_TOKEN, p, "Delete Alert", LocalTokensDictionary, SID));
        }
        public void GetAlerts()
        {
            // SelectAccount queues this after the complement data request.
            var p = new List<string> { SelectedClientID.ToString(), SelectedAccountID.ToString() };
            SendToServer(new ClientRequest(this, TokensEnum.GET_ALL_ALERTS_TOKEN, p, "Request All Alerts", LocalTokensDictionary, SID));
        }

        internal void GetStatementReport(long ClientId, string SelectedAccount, string From, string TO)
        {
            // Statement requests take the client ID and account from the caller, not from the
            // session's selection.
            var p = new List<string> { ClientId.ToString(), SelectedAccount, From, TO };
            SendToServer(new ClientRequest(this, TokensEnum.GET_STMT_ACCOUNTS_TOKEN, p, "Get Account Statement", LocalTokensDictionary, SID));
        }
        internal void GetTransStatementReport(long ClientId, string SelectedAccount, string From, string TO)
        {
            var p = new List<string> { ClientId.ToString(), SelectedAccount, From, TO };
            // Same four-field layout as GetStatementReport, under the transactions statement
            // token.
            SendToServer(new ClientRequest(this, TokensEnum.GET_STMT_ACC_TRANS_TOKEN, p, "Get trans Statement", LocalTokensDictionary, SID));
        }

        internal void GetPosStatementReport(long ClinetId, string SelectedAccount, string From, string TO)
        {
            var p = new List<string> { ClinetId.ToString(), SelectedAccount, From, TO };
            // Same four-field layout, under the open-positions statement token.
            SendToServer(new ClientRequest(this, TokensEnum.GET_STMT_ACC_POS_TOKEN, p, "Get pos Statement", LocalTokensDictionary, SID));
        }
    }
}
