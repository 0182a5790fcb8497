/*
 * Resolves which server address calls use and supplies access tokens. SetValues takes the given
 * mode or Config.Mode and picks ServerAddress by mode. A function service uses a proxy socket
 * path, proxy mode uses the remote address, and latest mode tries a live local HTTP proxy, falling
 * back to the remote address when the proxy file is missing or the proxy is not alive. A remote
 * address comes from a server config file or a function-service JSON file and is kept only if it
 * is an absolute https URI; otherwise Config.DefaultRemoteServer is used.
 */
using System.Collections.Concurrent;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Net;
using System.Reflection;
using Cyredor.Compute.Connect.Exceptions;
using System.Text.Json;
using System;

namespace Cyredor.Compute.Connect
{
    public class Connection
    {
        public ConfigMode Mode;
        public string ClientName = "dramezo-connect-dotnet";
        public string ServerAddress = "https://compute-api.example";
        public string RemoteServerAddress = "";
        public string JobNumber = "";

        /// <summary>
        /// When supplied, GetAccessToken awaits this task instead of acquiring a token, so a
        /// completed task yields the same token every time.
        /// </summary>
        public Task<string>? TokenTask = null;
        public TimeSpan HttpClientTimeout = TimeSpan.FromMinutes(15);

        public Connection(ConfigMode? Mode = null, Task<string>? tokenTask = null)
        {
            if (tokenTask != null) { TokenTask = tokenTask; }
            SetValues(Mode);
        }

        public Connection(string jobNumber, ConfigMode? Mode = null, Task<string>? tokenTask = null)
        {
            if (tokenTask != null) { TokenTask = tokenTask; }
            this.JobNumber = jobNumber; // Job Number must be set after base connection is set.
            SetValues(Mode);
        }
        /// <summary>
        /// A null Mode falls back to Config.Mode. ServerAddress is set before RemoteServerAddress,
        /// and in PROXY mode both end up as the remote address.
        /// </summary>
        public void SetValues(ConfigMode? Mode = null)
        {
            Logging.Initialise();
            if (Mode == null)
            {
                Mode = Config.Mode;
            }
            this.Mode = (ConfigMode)Mode;
            this.ServerAddress = SetServerWithUserConfigFile();
            this.RemoteServerAddress = this.FindRemote();
        }

        /// <summary>
        /// Order: the supplied token task, then a fixed placeholder when the global Config.Mode is
        /// FUNC_SERVICE, else a token acquired with the client id and secret variable names from
        /// Config.
        /// </summary>
        public async Task<string> GetAccessToken()
        {
            if (TokenTask != null)
            {
                return await TokenTask;
            }
            if (Config.Mode == ConfigMode.FUNC_SERVICE)
            {
                return "no authentication token required";
            }

            Task<string>? tokenTask = AcquireToken.WithEnvVarClientSecretFallbackIntegrated(Config.ClientIdEnvVarName, Config.ClientSecretEnvVarName);
            return await tokenTask;
        }

        /// <summary>
        /// Any mode other than the three handled yields an empty address.
        /// </summary>
        private string SetServerWithUserConfigFile()
        {

            if (this.Mode == ConfigMode.FUNC_SERVICE)
            {
                return FindProxy(true);
            }
            else if (this.Mode == ConfigMode.PROXY)
            {
                return this.FindRemote();
            }
            else if (this.Mode == ConfigMode.LATEST)
            {
                try
                {
                    return FindProxy(false);
                }
                catch (Exception e)
                {
                    // Only a missing proxy file or a dead proxy falls back to the remote address;
                    // any other exception propagates.
                    if (e is ProxyFileNotFound || e is ProxyNotAliveException) { return this.FindRemote(); }
                    throw;
                }
            }
            return "";
        }

        /// <summary>
        /// Branches on the global Config.Mode, not this instance's Mode.
        /// </summary>
        private string FindRemote()
        {
            if (Config.Mode == ConfigMode.FUNC_SERVICE)
            {
                return FindRemoteFuncService();
            }
            if (!File.Exists(Config.ServerConfigFilepath))
            { return Config.DefaultRemoteServer; }
            var remoteServerAddress = ReadServerTxt(Config.ServerConfigFilepath);
            return remoteServerAddress;
        }

        /// <summary>
        /// Looks for functionService.json beside the executing assembly and uses its ServerTxtLoc
        /// only if that file exists; otherwise the default remote server is returned.
        /// </summary>
        private string FindRemoteFuncService()
        {
            var fileLoc = Path.Join(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "functionService.json");
            if (File.Exists(fileLoc))
            {
                using (StreamReader reader = new StreamReader(fileLoc))
                {
                    FunctionServiceJson config = System.Text.Json.JsonSerializer.Deserialize<FunctionServiceJson>(reader.ReadToEnd())!;
                    if (config.ServerTxtLoc != null && File.Exists(config.ServerTxtLoc))
                    {
                        return ReadServerTxt(config.ServerTxtLoc);
                    }
                }
            }
            return Config.DefaultRemoteServer;
        }

        /// <summary>
        /// For example, text that is relative or uses http rather than https is replaced by the
        /// default remote server.
        /// </summary>
        private string ReadServerTxt(string location)
        {
            var serverAddress = File.ReadAllText(location).Trim();
            Uri serverAddressAsUri;
            if (Uri.TryCreate(serverAddress, UriKind.Absolute, out serverAddressAsUri) && serverAddressAsUri.Scheme == Uri.UriSchemeHttps)
            {
                return serverAddress;
            };
            return Config.DefaultRemoteServer;
        }

        /// <summary>
        /// The socket environment variable is returned only when UDS is true; with UDS false it is
        /// ignored. The proxy file's first line is the port and its second the socket path. The
        /// proxy must answer on that port before either address is returned.
        /// </summary>
        private string FindProxy(bool UDS = true)
        {
            var socketLocEnvVar = System.Environment.GetEnvironmentVariable("dramezo_proxysocket");
            if (socketLocEnvVar != null)
            {
                if (UDS)
                {
                    return socketLocEnvVar;
                }
            }
            if (File.Exists(Config.ProxyConfigFilePath))
            {

                var allText = File.ReadAllLines(Config.ProxyConfigFilePath);
                var port = allText[0];
                var sockLoc = allText[1];
                if (CheckForProxy(port))
                {
                    if (!UDS)
                    {
                        return ("http://127.0.0.1:" + port);
                    }
                    else
                    {
                        if (File.Exists(sockLoc))
                        {
                            return sockLoc;
                        }
                        else
                        {
                            throw new SocketNotFoundException();
                        }
                    }

                }
                else
                {
                    throw new ProxyNotAliveException();
                }
            }
            throw new ProxyFileNotFound();
        }

        /// <summary>
        /// Sends a HEAD to /alive on loopback with a one-second timeout; any exception, including
        /// an error status that GetResponse throws, counts as not alive.
        /// </summary>
        private bool CheckForProxy(string port)
        {
            bool isAlive;
            try
            {
                // Make http request to proxy url/alive
                HttpWebRequest request = WebRequest.Create("http://127.0.0.1:" + port + "/alive") as HttpWebRequest;
                request.Method = "HEAD";
                request.Timeout = 1000; // 1 second
                var response = request.GetResponse() as HttpWebResponse;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    isAlive = true; 
                }
                else
                {
                    isAlive = false;
                }
                response.Close();
            }
            catch (Exception)
            {
                isAlive = false;
            }


            return isAlive;
        }


    }

}
