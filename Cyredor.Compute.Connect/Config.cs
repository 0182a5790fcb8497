/*
 * Provides the library's shared settings and its HTTP clients. Config fixes per-user file paths
 * under the local application data folder, picks the mode from an environment variable, and then,
 * in its static constructor, loads identity settings from auth.json. Client builds HttpClient
 * instances. The parameterless path feeds one lazily created process-wide client. The
 * connection-based path gives FUNC_SERVICE connections a client that talks over a Unix domain
 * socket, and gives every other mode an ordinary TCP client.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.Connect.Exceptions;
using Newtonsoft.Json;
using System.Net;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Net.Http;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Cyredor.Compute.Connect
{
    /// <summary>
    /// File locations and settings shared by the whole library.
    /// </summary>
    public static class Config
    {
        public static readonly string CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute");
        public static readonly string TokenCachePath = Path.Combine(CacheDir, "msalcache.bin");
        public static readonly string LatestLibraries = Path.Combine(CacheDir, "latestLibraries.json");
        /// <summary>
        /// This field is not readonly, but the static constructor reads it once, before outside
        /// code can reassign it, so a later change never moves the auth.json lookup.
        /// </summary>
        public static string ServerConfigFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "server.txt");
        public static readonly string ProxyConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", $"localProxy.txt");
        public static string DefaultRemoteServer = "https://compute-api.example/api/";
        public static readonly string PdfServiceFilePath = Path.Combine(CacheDir, "pdfService.txt");

        public const string ClientIdEnvVarName = "COMPUTE_CLIENTID";
        public const string ClientSecretEnvVarName = "COMPUTE_CLIENTSECRET";
        /// <summary>
        /// Function-service mode is chosen when the environment variable equals "1". Otherwise the
        /// mode is LATEST.
        /// </summary>
        public static ConfigMode Mode = Environment.GetEnvironmentVariable("dramezo_function") == "1" ? ConfigMode.FUNC_SERVICE : ConfigMode.LATEST;

        // Is set from the auth.json file - bypasses env variable issue
        public static string? ClientId = null;
        public static string? ComputeApiID = null;
        public static string? TenantId = null;
        /// <summary>
        /// This default holds unless auth.json supplies an "authority" key.
        /// </summary>
        public static string Authority = "https://login.microsoftonline.com/";

        /// <summary>
        /// Outside function-service mode, the client, API and tenant ids are read from auth.json
        /// next to server.txt, when it exists. Keys that are absent leave the fields null.
        /// </summary>
        static Config()
        {
            // Mode's initializer runs before this body, so the mode is already known here. In
            // FUNC_SERVICE mode auth.json is never read and the four fields keep their initial
            // values.
            if (Mode != ConfigMode.FUNC_SERVICE) {
                string authPath = Path.Combine(Path.GetDirectoryName(ServerConfigFilepath)!, "auth.json");
                if (System.IO.File.Exists(authPath))
                {
                    // Every value must be a JSON string to fit Dictionary<string, string>. Any
                    // exception thrown here surfaces as a TypeInitializationException on the first
                    // use of Config.
                    var authFile = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(authPath))!;
                    if (authFile.ContainsKey("clientId"))
                    {
                        ClientId = authFile["clientId"];
                    }
                    if (authFile.ContainsKey("computeApiID"))
                    {
                        ComputeApiID = authFile["computeApiID"];
                    }
                    if (authFile.ContainsKey("tenantId"))
                    {
                        TenantId = authFile["tenantId"];
                    }
                    if (authFile.ContainsKey("authority"))
                    {
                        Authority = authFile["authority"];
                    }

                }
            }


        }
    }

    static class Client
    {
        /// <summary>
        /// One HttpClient for the whole process, created on first use.
        /// </summary>
        public static Lazy<HttpClient> HTTP = new Lazy<HttpClient>(InitClient);


        /// <summary>
        /// Each call builds a new client and does not touch the shared HTTP instance. Only
        /// FUNC_SERVICE connections get the socket client.
        /// </summary>
        public static HttpClient InitClient(Connection connection)
        {
            if (connection.Mode == ConfigMode.FUNC_SERVICE)
            {
                return InitSocketClient(connection);
            }
            return InitNormal();


        }
        /// <summary>
        /// Used only as the factory for the Lazy, so the shared client is always a plain TCP
        /// client.
        /// </summary>
        static HttpClient InitClient()
        {
            return InitNormal();
        }
        static HttpClient InitNormal()
        {

            // Automatic gzip decompression pairs with the Accept-Encoding gzip header set below.
            var clientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip
            };
            // A 15-minute timeout allows for long-running batch calculations.
            return new HttpClient(clientHandler)
            {
                Timeout = TimeSpan.FromMinutes(15),
                DefaultRequestHeaders =
                    {
                        Accept = {new MediaTypeWithQualityHeaderValue("application/json")},
                        AcceptEncoding = {new StringWithQualityHeaderValue("gzip")}
                    },
            };
        }

        /// <summary>
        /// Sends HTTP over the Unix domain socket at connection.ServerAddress instead of TCP.
        /// </summary>
        static HttpClient InitSocketClient(Connection connection)
        {
            // ServerAddress is used as a filesystem path to the socket, not as a URL.
            var UnixSocketPath = connection.ServerAddress;

            // ConnectCallback replaces normal connection setup, so every connection the handler
            // opens goes to the socket, whatever host the request URI names.
            var httpMessageHandler = new SocketsHttpHandler()
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.Unix, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
                    var endpoint = new System.Net.Sockets.UnixDomainSocketEndPoint(UnixSocketPath);
                    await socket.ConnectAsync(endpoint).ConfigureAwait(false);
                    // ownsSocket is false, so disposing the stream leaves the socket open.
                    return new System.Net.Sockets.NetworkStream(socket, false);
                }
            };
            var httpClient = new HttpClient(httpMessageHandler);
            // The timeout comes from the connection here, unlike the fixed 15 minutes of the plain
            // client.
            httpClient.Timeout = connection.HttpClientTimeout;
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            // This sets a process-wide static, so building a socket client also affects every
            // other ServicePointManager-based connection in the process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return httpClient;
        }
    }
}
