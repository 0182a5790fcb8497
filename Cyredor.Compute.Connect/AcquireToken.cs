/*
 * Gets access tokens for the compute API through MSAL, either as a signed-in user or as an
 * application with a client secret. The user flow tries the token cache silently and falls back to
 * an interactive account picker. Config values, when set, override the client, tenant and API id
 * arguments, and Config.Authority plus the tenant plus "/v2.0" forms the authority.
 * WithEnvVarClientSecretFallbackIntegrated chooses between the two flows from environment
 * variables read by ReadEnvironmentVariable.
 */
using Microsoft.Identity.Client;

namespace Cyredor.Compute.Connect
{
    public static class AcquireToken
    {
        public static async Task<string> WithIntegratedMicrosoftAsync(string clientId = "YOUR_CLIENT_ID", string tenantId = "YOUR_TENANT_ID")
        {
            var authResult = await AuthResultByIntegratedMicrosoftAsync(clientId, tenantId);
            return authResult.AccessToken;
        }

        public static async Task<AuthenticationResult> AuthResultByIntegratedMicrosoftAsync(string clientId = "YOUR_CLIENT_ID", string tenantId = "YOUR_TENANT_ID")
        {
            // ToLower makes the check case-insensitive, so "True" also stops here, before any MSAL
            // work, since the interactive fallback below needs someone to pick an account.
            if (ReadEnvironmentVariable("GITHUB_ACTIONS")?.ToLower() == "true")
            {
                throw new Exception("Running within a GitHub action and so token acquisition by integrated microsoft method is not possible");
            }

            IPublicClientApplication app;
            app = PublicClientApplicationBuilder
                .Create(Config.ClientId ?? clientId)
                .WithRedirectUri("http://localhost")
                .WithAuthority(new Uri($@"{Config.Authority}{Config.TenantId ?? tenantId}/v2.0"), true)
                .Build();

            // Set up on the user token cache before GetAccountsAsync and any acquisition call, so
            // those calls work against it.
            TokenCacheHelper.EnableSerialization(app.UserTokenCache);

            string ComputeApiID = Config.ComputeApiID ?? "api://YOUR_COMPUTE_API_ID";
            string[] scopes = new string[] { ComputeApiID + "/access_as_user" };

            var accounts = await app.GetAccountsAsync();
            AuthenticationResult authResult;
            try
            {
                // With no cached account, FirstOrDefault gives null and MSAL throws
                // MsalUiRequiredException, so a run with an empty cache goes to the interactive
                // branch.
                authResult = await app.AcquireTokenSilent(scopes, accounts.FirstOrDefault())
                   .ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // SelectAccount shows the account picker even when an account is already known.
                authResult = await app.AcquireTokenInteractive(scopes)
                   .WithPrompt(Prompt.SelectAccount)
                   .ExecuteAsync();
            }

            return authResult;
        }

        /// <summary>
        /// The caller's client id goes with its secret. The default tenant and API id arguments are
        /// used only when the matching Config value is null.
        /// </summary>
        public static async Task<string> WithClientSecretAsync(string clientID, string clientSecret, string tenantID = "YOUR_TENANT_ID", string computeApiID = "api://YOUR_COMPUTE_API_ID")
        {
            if (clientID == null || clientSecret == null)
            {
                throw new Exception("ClientID or client secret null. Cannot acquire a token via the client secret method.");
            }

            IConfidentialClientApplication app;
            app = ConfidentialClientApplicationBuilder
                .Create(clientID)
                .WithAuthority(new Uri($@"{Config.Authority}{Config.TenantId ?? tenantID}/v2.0"), true)
                .WithClientSecret(clientSecret)
                .Build();

            // Client-credential flows take the ".default" scope, which asks for the application
            // permissions already granted on the API rather than naming them.
            var scopes = new[] { $@"{Config.ComputeApiID ?? computeApiID}/.default" };

            var result = await app.AcquireTokenForClient(scopes).ExecuteAsync();

            if (result == null)
            {
                throw new Exception("Could not acquire token");
            }

            return result.AccessToken;
        }

        /// <summary>
        /// Both variables must resolve to a value for the client secret flow; if either is missing
        /// it falls back to the user flow with default arguments, which still throws under GitHub
        /// Actions.
        /// </summary>
        public static async Task<string> WithEnvVarClientSecretFallbackIntegrated(string clientIdEnvVar = "COMPUTE_CLIENTID", string clientSecretEnvVar = "COMPUTE_CLIENTSECRET")
        {
            var id = ReadEnvironmentVariable(clientIdEnvVar);
            var sec = ReadEnvironmentVariable(clientSecretEnvVar);

            if (id == null || sec == null)
            {
                return await WithIntegratedMicrosoftAsync();
            }
            else
            {
                return await WithClientSecretAsync(id, sec);
            }
        }

        /// <summary>
        /// Returns the first non-null value in the order machine, user, process, so a machine-level
        /// setting hides a process one of the same name; on non-Windows systems only the process
        /// lookup yields values.
        /// </summary>
        public static string? ReadEnvironmentVariable(string key)
        {
            var userSettingsValue = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.Machine);

            if (userSettingsValue == null)
            {
                userSettingsValue = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.User);
            }

            if (userSettingsValue == null)
            {
                userSettingsValue = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.Process);
            }

            return userSettingsValue;
        }

    }
}
