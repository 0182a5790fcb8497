using System.DirectoryServices.AccountManagement;
using Newtonsoft.Json;

namespace Cyredor.Compute.Connect;

/// <summary>
/// Usage telemetry is sent only in DEFAULT mode and only for the client names checked below.
/// </summary>
public static class PostHog
{
    /// <summary>
    ///     Sends time profiling data to PostHog for a Grasshopper/Excel server call
    /// </summary>
    /// <param name="milliseconds">The time for the server call in Ms</param>
    /// <param name="connection">Connection object containing the authentication token</param>
    /// <param name="endpoint">The endpoint that we are calling</param>
    /// <param name="serverAddress">The server address json fetched from the main endpoint</param>
    /// <param name="startTime">Start time of the function that is being profiled</param>
    /// <param name="endTime">End time of the function that is being profiled</param>
    public static void SendGenericData(
        long milliseconds,
        Connection connection,
        string endpoint,
        string serverAddress,
        DateTime startTime,
        DateTime endTime
    )
    {
        // do not run if posthog is not enabled
        if (connection.Mode == ConfigMode.PROXY || connection.Mode == ConfigMode.FUNC_SERVICE)
        {
            return;
        }

        // The literal "grashopper" must match the ClientName exactly; this filter also makes the
        // "unknown" fallback below unreachable.
        if (connection.ClientName != "excel" && connection.ClientName != "grashopper")
        {
            return;
        }

        Dictionary<string, object> kvps =
            new()
            {
                { "time", milliseconds },
                { "mode", connection.Mode },
                { "endpoint", endpoint },
                { "serverAddress", serverAddress },
                { "startTime", startTime.ToString("u") },
                { "endTime", endTime.ToString("u") }
            };

        if (connection.ClientName != "")
        {
            kvps["clientName"] = connection.ClientName;
        }
        else
        {
            kvps["clientName"] = "unknown";
        }

        // no need to await this, we just fire and forget to PostHog
        // no need to block the control thread
        _ = SendToPostHog("GenericAsyncData_request", kvps);
    }

    /// <summary>
    ///     Sends time profiling data to PostHog for a Grasshopper/Excel (proxy) server call done by the CallController.cs
    /// </summary>
    /// <param name="milliseconds">The time for the server call in Ms</param>
    /// <param name="connection">Connection object containing the authentication token</param>
    /// <param name="startTime">Start time of the function that is being profiled</param>
    /// <param name="endTime">End time of the function that is being profiled</param>
    public static void SendCallControllerData(
        long milliseconds,
        Connection connection,
        DateTime startTime,
        DateTime endTime
    )
    {
        // do not run if posthog is not enabled
        if (connection.Mode == ConfigMode.PROXY || connection.Mode == ConfigMode.FUNC_SERVICE)
        {
            return;
        }

        if (connection.ClientName != "excel" && connection.ClientName != "grashopper")
        {
            return;
        }

        Dictionary<string, object> kvps =
            new()
            {
                { "time", milliseconds },
                { "mode", connection.Mode },
                { "startTime", startTime.ToString("u") },
                { "endTime", endTime.ToString("u") }
            };

        if (connection.ClientName != "")
        {
            kvps["clientName"] = connection.ClientName;
        }
        else
        {
            kvps["clientName"] = "unknown";
        }

        // no need to await this, we just fire and forget to PostHog
        // no need to block the control thread
        _ = SendToPostHog("CallControllerData_request", kvps);
    }

    /// <summary>
    /// Changes the caller's dictionary in place by adding distinct_id and email.
    /// </summary>
    public static async Task<HttpResponseMessage> SendToPostHog(
        string eventName,
        Dictionary<string, object> kvps
    )
    {
        if (!kvps.ContainsKey("distinct_id"))
        {
            // Same name format as the PDF author, so the two match for a given user.
            kvps["distinct_id"] = Environment.UserName.Replace(".", " ");
        }

        kvps["email"] = _email;

        // construct (send) the request string
        var content = new StringContent(
            JsonConvert.SerializeObject(new PhContainer(eventName, kvps)),
            System.Text.Encoding.UTF8,
            "application/json"
        );
        var response = await _phClient.PostAsync(
            "https://posthog.insights.example/capture/",
            content
        );

        return response;
    }

    /// <summary>
    ///     Gets the email of the user from the domain
    ///     Executes only once, email is cached in emailcache
    /// </summary>
    private static string _email
    {
        // A failed lookup is not cached, so each later call tries again. An empty address is also
        // retried every time.
        get
        {
            try
            {
                if (string.IsNullOrEmpty(emailCache))
                {
                    // UserPrincipal needs a domain context and throws on machines with no domain,
                    // which the catch handles.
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

    private class PhContainer
    {
        public PhContainer(string eventName, Dictionary<string, object> data)
        {
            ph_event = eventName;
            properties = data;
        }

        /// <summary>
        /// The property is private, but JsonProperty still serialises it as "event".
        /// </summary>
        [JsonProperty("event")]
        private string ph_event { get; set; }

        public Dictionary<string, object> properties { get; set; }

        [JsonProperty("api_key")]
        private string api_key { get; set; } = "<POSTHOG_API_KEY>";
    }

    private static HttpClient _phClient = new(); // our own http client as we don't need all the other headers/etc from Connect

    private static string emailCache = "";
}
