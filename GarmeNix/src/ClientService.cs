/*
 * Wraps one RestSharp client bound to a base URL and returns server replies as Result values
 * instead of throwing. CreateDemoAccount sends a GET with the account fields as parameters and
 * rejects any non-200 status. It then unwraps a JSON envelope whose D member is itself a JSON
 * string holding the account. Any exception is reported through VertexAppManager and returned as
 * the error text. getError separately turns the server's negative status codes into localized
 * messages, or an empty string for codes it does not list.
 */
using Newtonsoft.Json;
using OperationResult;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeNix.Models.Responses;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix
{
    public class ClientService
    {
        /// <summary>
        /// Created once in the constructor and reused for every request, so all paths resolve
        /// against the same base URL.
        /// </summary>
        RestClient client;
        /// <summary>
        /// Used by both deserialization passes: JSON nulls leave field defaults untouched, and
        /// unknown members are skipped rather than throwing, so extra or absent server fields do
        /// not fail parsing.
        /// </summary>
        JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public ClientService(string url)
        {
            client = new RestClient(url);
        }

        /// <summary>
        /// Every parameter is sent, including the optional ones, which go out as empty strings when
        /// omitted; deposit is passed as text, so its formatting is up to the caller.
        /// </summary>
        public async Task<Result<DemoAccount, string>> CreateDemoAccount(string fName,string Tel, string deposit, string Email = "", string address = "",string country="", string IPAddress = "")
        {
            try
            {

                // With Method.Get, the values added below travel in the query string rather than
                // in a body.
                var request = new RestRequest("/CreateDemoAccount", Method.Get);
                request.AddParameter("fname", fName);
                request.AddParameter("tel", Tel);
                request.AddParameter("email", Email);
                request.AddParameter("address", address);
                request.AddParameter("deposit", deposit);
                request.AddParameter("country", country);
				request.AddParameter("IPAddress", IPAddress);

				// The token source is local and this method never cancels it, so it adds no
				// cancellation of its own.
				CancellationTokenSource cts = new CancellationTokenSource();
                RestResponse response = await client.ExecuteAsync(request, cts.Token);

				// Any status other than 200, including other 2xx codes such as 204, is returned as
				// a failure carrying the HTTP reason phrase rather than the body.
				if (response.StatusCode != System.Net.HttpStatusCode.OK)
				{
					return Helpers.Error(response.StatusDescription);
				}
				// The reply is double-encoded, so it is parsed twice: once for the envelope, then
				// again for the account string in D. A null or malformed Content, a null envelope
				// or a null D throws, and the exception lands in the catch below.
				var res = JsonConvert.DeserializeObject<OneParamResponse>(response.Content, settings);
				var res2 = JsonConvert.DeserializeObject<DemoAccount>(res.D, settings);
				return Helpers.Ok(res2);
			}
            catch (Exception e)
            {
                // The exception is tracked before conversion, so callers see only e.Message while
                // the full exception is still reported.
                VertexAppManager.Instance.TrackError(e);
                return Helpers.Error(e.Message);
            }
        }

        /// <summary>
        /// Looks up the text at call time through LocalizationResourceManager.Current, so the
        /// message follows the current language. For example, -2 returns the NoEnoughMoney text,
        /// while -3 has no case and falls through to the default.
        /// </summary>
        string getError(long res)
        {
            switch (res)
            {
                // Several codes share one resource key: -249 and -228 both give InvalidPrice, and
                // -243 and -10 both give PositionClosed.
                case -1200:
                    return LocalizationResourceManager.Current.GetValue("IsPaging");
                case -1000:
                    return LocalizationResourceManager.Current.GetValue("Empty");
                case -251:
                    return LocalizationResourceManager.Current.GetValue("InvalidPeriod");
                case -249:
                    return LocalizationResourceManager.Current.GetValue("InvalidPrice");
                case -247:
                    return LocalizationResourceManager.Current.GetValue("UnexpectedDatabaseError");
                case -246:
                    return LocalizationResourceManager.Current.GetValue("Alreadyprocessed");
                case -244:
                    return LocalizationResourceManager.Current.GetValue("PositionHasSLTP");
                case -243:
                    return LocalizationResourceManager.Current.GetValue("PositionClosed");
                case -242:
                    return LocalizationResourceManager.Current.GetValue("InvalidClient");
                case -241:
                    return LocalizationResourceManager.Current.GetValue("NoPrivilege");
                case -240:
                    return LocalizationResourceManager.Current.GetValue("InvalidUsername");
                case -239:
                    return LocalizationResourceManager.Current.GetValue("InvalidOldPassword");
                case -238:
                    return LocalizationResourceManager.Current.GetValue("InvalidPassword");
                case -237:
                    return LocalizationResourceManager.Current.GetValue("InvalidNewOldSamePassword");
                case -236:
                    return LocalizationResourceManager.Current.GetValue("FreezedPosition");
                case -235:
                    return LocalizationResourceManager.Current.GetValue("InvalidSerial");
                case -233:
                    return LocalizationResourceManager.Current.GetValue("InvalidOperationType");
                case -232:
                    return LocalizationResourceManager.Current.GetValue("InvalidLogin");
                case -231:
                    return LocalizationResourceManager.Current.GetValue("NoAccount");
                case -230:
                    return LocalizationResourceManager.Current.GetValue("AllLotsAreManaged");
                case -229:
                    return LocalizationResourceManager.Current.GetValue("InvalidOrderID");
                case -228:
                    return LocalizationResourceManager.Current.GetValue("InvalidPrice");
                case -227:
                    return LocalizationResourceManager.Current.GetValue("InvalidOrMissingParametersError");
                case -226:
                    return LocalizationResourceManager.Current.GetValue("InvalidDepositeAmountError");
                case -225:
                    return LocalizationResourceManager.Current.GetValue("DateISNotLogical");
                case -224:
                    return LocalizationResourceManager.Current.GetValue("BuyOnlySymbol");
                case -223:
                    return LocalizationResourceManager.Current.GetValue("CloseOnlySymbol");
                case -222:
                    return LocalizationResourceManager.Current.GetValue("InvalidUserOrSending");
                case -221:
                    return LocalizationResourceManager.Current.GetValue("UnableSendMail");
                case -220:
                    return LocalizationResourceManager.Current.GetValue("LockedAccount");
                case -219:
                    return LocalizationResourceManager.Current.GetValue("ReadOnlyAccount");
                // -218 and -217 both map to LimitNotExist.
                case -218:
                    return LocalizationResourceManager.Current.GetValue("LimitNotExist");
                case -217:
                    return LocalizationResourceManager.Current.GetValue("LimitNotExist");
                case -216:
                    return LocalizationResourceManager.Current.GetValue("UnableUpdateLimit");
                case -215:
                    return LocalizationResourceManager.Current.GetValue("UnablePlaceLimit");
                case -214:
                    return LocalizationResourceManager.Current.GetValue("UnableUpdateSLTP");
                case -213:
                    return LocalizationResourceManager.Current.GetValue("UnableDeleteSLTP");
                case -212:
                    return LocalizationResourceManager.Current.GetValue("UnableDeleteOrder");
                case -211:
                    return LocalizationResourceManager.Current.GetValue("OrderTypeError");
                case -210:
                    return LocalizationResourceManager.Current.GetValue("NoDataforID");
                case -209:
                    return LocalizationResourceManager.Current.GetValue("DateFormatError");
                case -208:
                    return LocalizationResourceManager.Current.GetValue("InvalidSymbolNameOrID");
                case -207:
                    return LocalizationResourceManager.Current.GetValue("InvalidUsernamePassword");
                case -206:
                    return LocalizationResourceManager.Current.GetValue("ClosingTicketsError");
                case -205:
                    return LocalizationResourceManager.Current.GetValue("InvalidAmount");
                case -204:
                    return LocalizationResourceManager.Current.GetValue("InvalidOrderIdentifier");
                case -203:
                    return LocalizationResourceManager.Current.GetValue("InvalidTicketID");
                case -202:
                    return LocalizationResourceManager.Current.GetValue("InvalidAccountIdentifier");
                case -201:
                    return LocalizationResourceManager.Current.GetValue("LoginRequired");
                case -200:
                    return LocalizationResourceManager.Current.GetValue("WebServiceError");
                // Codes above -200 form a separate, sparse range; values absent from both ranges,
                // such as -1, -3 or -248, get no message.
                case -51:
                    return LocalizationResourceManager.Current.GetValue("BadConnection");
                case -50:
                    return LocalizationResourceManager.Current.GetValue("MarketConditionViolated");
                case -11:
                    return LocalizationResourceManager.Current.GetValue("PositionPended");
                case -10:
                    return LocalizationResourceManager.Current.GetValue("PositionClosed");
                case -6:
                    return LocalizationResourceManager.Current.GetValue("OrderProcessed");
                case -5:
                    return LocalizationResourceManager.Current.GetValue("TradingClosed");
                case -4:
                    return LocalizationResourceManager.Current.GetValue("HedgingNotAllowed");
                case -2:
                    return LocalizationResourceManager.Current.GetValue("NoEnoughMoney");
                default:
                    break;
            }
            // An empty string marks an unknown code, including zero and any positive value, so
            // callers must check for it rather than expect a message.
            return "";
        }
    }
}
