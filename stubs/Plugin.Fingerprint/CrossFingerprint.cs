// Stand-in for the Fingerprint plugin (Plugin.Fingerprint, Plugin.Fingerprint.Abstractions): this
// phone has no fingerprint reader, so none is available and no authentication succeeds.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoFingerprint();
    }

    /// <summary>
    /// A phone without a fingerprint reader.
    /// </summary>
    class NoFingerprint : IFingerprint
    {
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(false);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = false });
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// The phone's fingerprint reader.
    /// </summary>
    public interface IFingerprint
    {
        /// <summary>
        /// Whether the phone can authenticate by fingerprint.
        /// </summary>
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        /// <summary>
        /// Asks the user for a fingerprint.
        /// </summary>
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    /// <summary>
    /// What the fingerprint dialog says.
    /// </summary>
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        /// <summary>
        /// Whether the user was recognised.
        /// </summary>
        public bool Authenticated { get; set; }
    }
}
