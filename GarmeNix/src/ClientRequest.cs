using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using VFXConnections;
using GarmeNix.ViewModels;

namespace GarmeNix
{
    public class ClientRequest
    {
        #region Constants

        /// <summary>
        /// A default request parameter will be reset to the parameter list with this value.
        /// </summary>
        public const string PARAMETER_DEFAULT = "1&NS&I";

        /// <summary>
        /// Parameters are separated by this string
        /// </summary>
        public const string ParamSep = "G)_";

        /// <summary>
        /// Stock row request parameters end with this SROW
        /// </summary>
        public const string m_SROWEND = "+3!";

        /// <summary>
        /// Token List Login Request ends with this string
        /// </summary>
        public const string TKN_END = "s?<";

        /// <summary>
        /// Session ID Parameter end with this string
        /// </summary>
        public const string SID_END = "&h,";

        /// <summary>
        /// Mass cell request cell clicks end with this 
        /// </summary>
        public const string CELL_END = "R,0";

        /// <summary>
        /// Parameter list can't be fetched from parameter view model. Just send default parameter if all attempts failed.
        /// </summary>
        public const string INVALID_PARAMETER = "X$#INVALID";

        #endregion
        #region Facade

        public BaseViewModel ViewModel { get; set; }
        #endregion
        #region VFX Client

        public ClientRequest(ClientSession ServerAppClient, TokensEnum Token, List<string> ParameterList, string Description, ConcurrentDictionary<string, GarmeNix.VFXToken> TokensDictionary, long SID,BaseViewModel ViewModel = null)
        {
            this.ServerAppClient = ServerAppClient;
            // Takes the first entry whose TokenID matches. Among duplicate IDs, the dictionary's
            // enumeration order decides which one is used.
            this.VFXToken = TokensDictionary.FirstOrDefault(x => x.Value.TokenID == Token).Value;
            this.ParameterList = ParameterList;
            this.Description = Description;
            this.TokensDictionary = TokensDictionary;
            this.SessionID = SID;
            this.ViewModel = ViewModel;
        }

        private ConcurrentDictionary<string, VFXToken> TokensDictionary;
        private long SessionID;


        // Request process information is here.
        public bool Faild { get; set; }
        public bool Sent { get; set; }
        public bool WaitingResult { get; set; }
        public ClientSession ServerAppClient { get; set; }
        public string Description { get; set; }



        public bool Send()
        {
            // Counts as sent only when ClientSession.Send reports more than zero. Zero or a
            // negative result is treated as failure.
            this.Sent = ServerAppClient.Send(BuildRequest(VFXToken.TokenID, ParameterList, SessionID.ToString())) > 0;
            // WaitingResult and Faild are reset from Sent on every call, so a retry overwrites the
            // earlier outcome.
            this.WaitingResult = Sent;
            Faild = !Sent;
            
            return Sent;
        }

        /// <summary>
        /// This function will create request capable with vfx format.
        /// </summary>
        /// <param name="Token">Request token enum</param>
        /// <param name="Parameters">Prozess parameters to send</param>
        /// <param name="SessionDescription">Session ID</param>
        /// <returns></returns>
        public string BuildRequest(TokensEnum Token, List<string> Parameters, string SessionDescription)
        {
            VFXToken vFXToken = this.TokensDictionary.FirstOrDefault(x => x.Value.TokenID == Token).Value;
            
            // With no parameters no separator is written. Key "K" and session 42 give
            // "Ks?<42&h,+3!".
            if(Parameters == null)
                return vFXToken.Key + TKN_END + SessionDescription + SID_END + m_SROWEND;
            
            string FullyQualifiedRequestParams;
            // Layout is key, TKN_END, session, SID_END, the parameters, then m_SROWEND. Key "K",
            // session 42 and ["a","b"] give "Ks?<42&h,G)_aG)_b+3!".
            FullyQualifiedRequestParams = vFXToken.Key + TKN_END + SessionDescription + SID_END +
                AppendParameters(Parameters) + m_SROWEND;

            return FullyQualifiedRequestParams;
        }
        
        /// <summary>
        /// Append request parameters with special charecters for diving parameters to order and using
        /// </summary>
        /// <param name="Parameters">Parameters that will send with process</param>
        /// <returns>assembled parameter value</returns>
        public string AppendParameters(List<string> Parameters)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // An empty list yields "". A null list throws here, is caught and also yields "".
                foreach (var item in Parameters)
                {
                    // The separator goes before every item and never after the last one, so
                    // "a","b" becomes "G)_aG)_b".
                    sb.Append(ParamSep);
                    sb.Append(item);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                return "";
            }
        }
        #endregion

        public List<string> ParameterList;
        public VFXToken VFXToken;

    }
}
