using System;

namespace GarmeNix
{
    /// <summary>
    /// One entry of the session's token table: the message name, the literal key written on the
    /// wire, and the ServerResult type that handles the message or the reply to it.
    /// </summary>
    public class VFXToken
    {
        /// <summary>
        /// The description and the parameter count only document the table; nothing reads them,
        /// so they are not kept.
        /// </summary>
        public VFXToken(TokensEnum tokenId, string key, string description, int parametersCount, Type responseType)
        {
            TokenID = tokenId;
            Key = key;
            ResponseType = responseType;
        }

        public TokensEnum TokenID { get; }

        /// <summary>
        /// The key a request is sent with. It can differ from the dictionary key that a received
        /// row is matched on.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Created with Activator.CreateInstance, so it needs a public parameterless constructor.
        /// </summary>
        public Type ResponseType { get; }
    }
}
