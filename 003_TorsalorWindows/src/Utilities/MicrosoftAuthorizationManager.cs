using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Identity.Client;
using Logger = Torsalor.Logging.Logger;

namespace Torsalor.Windows.Utilities
{
    /// <summary>
    /// Microsoft (Entra ID) sign-in through MSAL. The id token of a result is what the API's
    /// AuthMicrosoft takes. Any failure, a badly configured client included, gives null, so the
    /// caller falls back to the login page.
    /// </summary>
    internal static class MicrosoftAuthorizationManager
    {
        private static readonly string[] Scopes = { "email" };
        private static IPublicClientApplication _application;

        /// <summary>
        /// The window the interactive sign-in is shown over.
        /// </summary>
        public static Window DefaultWindow { get; set; }

        private static IPublicClientApplication Application =>
            _application ?? (_application = PublicClientApplicationBuilder.Create(Constants.MicrosoftClientID)
                .WithAuthority(Constants.MicrosoftLoginUrl + Constants.MicrosoftTenant)
                .WithRedirectUri($"http://localhost:{Constants.RedirectPort}")
                .Build());

        /// <summary>
        /// Signs in with a cached account, else with the Windows account; null when neither works
        /// without asking the user.
        /// </summary>
        public static async Task<AuthenticationResult> AuthenticateSilent()
        {
            try
            {
                var account = (await Application.GetAccountsAsync()).FirstOrDefault();
                if (account != null)
                {
                    return await Application.AcquireTokenSilent(Scopes, account).ExecuteAsync();
                }

                return await Application.AcquireTokenByIntegratedWindowsAuth(Scopes).ExecuteAsync();
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.Write($"Microsoft silent sign-in: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Asks the user to sign in over DefaultWindow; null when cancelled or refused.
        /// </summary>
        public static async Task<AuthenticationResult> Authenticate()
        {
            try
            {
                var builder = Application.AcquireTokenInteractive(Scopes);
                if (DefaultWindow != null)
                {
                    builder = builder.WithParentActivityOrWindow(new WindowInteropHelper(DefaultWindow).Handle);
                }

                return await builder.ExecuteAsync();
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.Write($"Microsoft sign-in: {ex.Message}");
                return null;
            }
        }
    }
}
