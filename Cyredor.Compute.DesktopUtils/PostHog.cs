/*
 * Sends an analytics event to the PostHog capture endpoint as JSON. The user name as distinct id,
 * a UTC timestamp and the user's directory email are added to the caller's properties. One
 * HttpClient is shared by all calls.
 */
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;

namespace Cyredor.Compute.DesktopUtils;

public static class PostHog
{
    // For reporting to posthog
    private static HttpClient _phClient = new HttpClient();
    private static string emailCache = "";

    /// <summary>
    /// Caches the first non-empty email. A null or empty result is looked up again next time, and a
    /// failed lookup returns an error text without caching it.
    /// </summary>
    private static string email
    {
        get
        {
            try
            {
                if (string.IsNullOrEmpty(emailCache))
                {
                    emailCache = UserPrincipal.Current.EmailAddress;
                }

                return emailCache;
            }
            catch
            {
                return "Email get error";
            }
        }
    }

    public static async Task<HttpResponseMessage> SendToPostHog(string eventName, Dictionary<string, object> kvps)
    {
        // Dots in the login name become spaces, so first.last is sent as first last.
        var username = Environment.UserName.Replace(".", " ");
        var timestamp = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
        var defaults = new Dictionary<string, object>()
        {
            { "distinct_id", username },
            { "event_timestamp", timestamp },
            { "email", email }
        };
        if (kvps != null)
        {
            // A caller key that matches a default, such as email, makes ToDictionary throw on the
            // duplicate key.
            defaults = defaults.Concat(kvps).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        var payLoadObject = new PhContainer(eventName, defaults);
        string content = JsonConvert.SerializeObject(payLoadObject);
        var stringContent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");

        return await _phClient.PostAsync("https://eu.posthog.com/capture/", stringContent);
    }

    /// <summary>
    /// Internal container for sending posthog request
    /// </summary>
    private class PhContainer
    {
        /// <summary>
        /// The JsonProperty attributes make Newtonsoft serialize these private properties under the
        /// names event and api_key.
        /// </summary>
        [JsonProperty("event")]
        private string ph_event { get; set; }

        public Dictionary<string, object> properties { get; set; }

        [JsonProperty("api_key")]
        private string api_key { get; set; } = "<POSTHOG_API_KEY>";

        public PhContainer(string eventName, Dictionary<string, object> data)
        {
            this.ph_event = eventName;
            this.properties = data;
        }
    }
}
