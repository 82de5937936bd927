/*
 * Biometric plugin contract. It reports availability either as an enum or as a bool, each
 * optionally counting alternative authentication. It runs a cancellable asynchronous
 * authentication driven by a request configuration, and it reports which authentication type the
 * device offers.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Plugins.Biometric
{
    public interface IFingerprintService
    {
        FingerprintAvailability GetAvailability(bool allowAlternativeAuthentication = false);

        bool IsAvailable(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig,
            CancellationToken cancellationToken = default);

        AuthenticationType GetAuthenticationType();
    }
}
