using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;

namespace Cyredor.Compute.Connect
{
    /// <summary>
    /// Static entry point for every API call the SDK makes; all requests go through GenericAsync,
    /// and the calc runs build their query strings before reaching it.
    /// </summary>
    public static class Call
    {

        /// <summary>
        /// The lower-cased name of the value is sent as the resultType query parameter, so renaming
        /// a member changes what the server receives.
        /// </summary>
        public enum ResultType
        {
            Mini,
            Simple,
            Full
        };

        /// <summary>
        /// The integer values are sent as the status query parameter, so they must stay 1, 2 and 3.
        /// </summary>
        public enum PublishingStatus
        {
            Published = 1,
            HasErrors = 2,
            Processing = 3
        };

        /// <summary>
        /// The point of entry for all calls made to the API. This function handles Functional Service Mode, Bearer token calls, and returns a string.
        /// <br/><br/>
        /// [For developers] All calls to the API (e.g. GetCalcAsync) use this function under the hood.
        /// <br/><br/>
        /// <b>Calc Runs should not use this function</b> - please use <see cref="Call.ExecuteCalculationAsync(Connection, Calc, bool, Dictionary{string, object}, Call.ResultType, bool, bool, bool, bool)"/> 
        /// or <see cref="Call.ExecuteCalculationAsync(Connection, int, bool, Dictionary{string, object}, Call.ResultType, string, int, int, int, bool, bool, bool, bool)"/>
        /// </summary>
        public static async Task<string> GenericAsync(Connection connection, string endpoint, string body = "", CallType callType = CallType.INFERRED, string serverAddress = null)
        {
            DateTime startTime = DateTime.Now;
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

            var token = await connection.GetAccessToken();
            // An empty or null serverAddress falls back to the connection's server.
            serverAddress = string.IsNullOrEmpty(serverAddress) ? connection.ServerAddress : serverAddress;
            // "/api/" is appended only when it is not already there, so a connection address
            // ending in "/api/" is not doubled. Addresses that end in "/api" with no slash still
            // get "/api/" added.
            if (!serverAddress.EndsWith("/api/") && Config.Mode != ConfigMode.FUNC_SERVICE)
            {
                serverAddress += "/api/";
            }
            // In FUNC_SERVICE mode the server address is dropped and the path becomes relative,
            // e.g. "calcs/5" becomes "/api/calcs/5". MakeUDSRequest then resolves it against the
            // fixed loopback base address.
            if (Config.Mode == ConfigMode.FUNC_SERVICE) // fix endpoint if UDS
            {
                serverAddress = "";
                endpoint = "/api/" + endpoint;
            }

            string url = serverAddress + endpoint;

            // Every call builds a fresh client through InitClient.
            var httpClient = Client.InitClient(connection);

            // default calltype
            if (callType == CallType.INFERRED && string.IsNullOrEmpty(body))
            {
                callType = CallType.GET;
            }
            else if (callType == CallType.INFERRED)
            {
                callType = CallType.POST;
            }

            string result;
            if (Config.Mode == ConfigMode.FUNC_SERVICE)
            {
                result = await MakeUDSRequest(url, connection, callType, body, httpClient);
            } else
            {
                result = await MakeHttpRequest(url, token, connection, callType, body, httpClient);
            }

            watch.Stop();
            DateTime endTime = DateTime.Now;

            // Timing covers the token fetch and the request. It is reported only on success,
            // because a failed request throws before this line.
            PostHog.SendGenericData(watch.ElapsedMilliseconds, connection, endpoint, serverAddress, startTime, endTime);

            return result;
        }

        private static async Task<string> MakeUDSRequest(string url, Connection connection, CallType callType, string body, HttpClient HttpClient)
        {
            // The URL passed in is a relative path such as "/api/calcs/5", and it needs a base
            // address to resolve against.
            HttpClient.BaseAddress = new Uri("http://127.0.0.1");
            var content = new StringContent(body, Encoding.UTF8, "application/json");

            // Headers are added to the client's defaults rather than to the request, so this
            // relies on each call getting its own client from InitClient.
            HttpClient.DefaultRequestHeaders.Add("dramezo-server", connection.RemoteServerAddress);

            HttpResponseMessage response;
            if (callType == CallType.POST)
            {
                response = await HttpClient.PostAsync(url, content);
            }
            else if (callType == CallType.GET)
            {
                response = await HttpClient.GetAsync(url);
            } else
            {
                // Only GET and POST are supported; any other call type throws before a request is
                // sent.
                throw new Exception("Call type not handled");
            }

            // A non-success status throws with the response body included, so the server's error
            // text reaches the caller.
            if (!response.IsSuccessStatusCode)
            {
                var contentF = await response.Content.ReadAsStringAsync();
                throw new Exception($"Failed with status code {response.StatusCode}. Content: {contentF}");
            }
            var responseContent = await response.Content.ReadAsStringAsync();
            return responseContent;
        }

        private static async Task<string> MakeHttpRequest(string url, string token, Connection connection, CallType callType, string body, HttpClient HttpClient)
        {
            using var request = new HttpRequestMessage();
            request.RequestUri = new Uri(url);
            // The bearer token is set on each request, not on the client, so no token is left in
            // the client's default headers.
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
            request.Headers.Add("dramezo-server", connection.RemoteServerAddress);
            if (callType == CallType.GET)
            {
                request.Method = HttpMethod.Get;
            }
            else if (callType == CallType.POST)
            {
                request.Method = HttpMethod.Post;
                // The body is attached only for POST. A GET ignores any body passed in.
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                request.Content = content;
            } else
            {
                throw new Exception("Call type not handled");
            }

            using (var cts = new System.Threading.CancellationTokenSource())
            {
                // The timeout comes from the connection instead of the client. When it runs out,
                // SendAsync is cancelled and throws.
                cts.CancelAfter(connection.HttpClientTimeout);
                using (var response = await HttpClient.SendAsync(request, cts.Token))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        return responseContent;
                    }
                    else
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Failed with status code {response.StatusCode}. Content: {content}");
                    }
                }
            }
        }

        /// <summary>
        /// Calls an Cyredor.Compute Calc with a dictionary of inputs. Handles file uploads AND downloads.
        /// </summary>
        /// <remarks>
        /// Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.
        /// <br/><br/>
        /// Output data from a calc can specify which files should be downloaded, using <see cref="CalcRecordFile"/>. The output will appear under <see cref="CalcRecord.Output"/>, with the file paths replaced with the downloaded absolute file paths.
        /// </remarks>
        /// <param name="batch">If true, task id will be returned. Use <see cref="GetBatchTaskAsync(Connection, Guid)"/> with the task id to receive status updates.</param>
        /// <param name="inputs">A dictionary of inputs with a string input name as key and input data as value, e.g. from <see cref="JVM.FromJSON(string, TypeConverter[])"/></param>
        /// <param name="resultType">Mini (default) - results are returned in json. Simple - results are returned in feather/arrow format. Full - as simple, but stress, utilisation and deflections are included</param>
        /// <param name="useFanOut">Whether to use fan out execution to make the calc faster. But more compute costs.</param>
        /// <param name="parallel">Whether to use a parallel library version instead of the normal library version (if it exists).</param>
        /// <param name="uploadFiles">Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.</param>
        /// 
        /// [EXAMPLE]
        /// <example>
        /// This example will run a force calculation:
        /// <code>
        /// var connection = new Connection("<your API key>");
        /// var calcs = Call.GetCalcsByApiAsync(connection, "POST /loads/point").Result;
        /// var calc = calcs.First();
        /// var calcRecord = await Call.ExecuteCalculationAsync(connection, calc, true);
        /// </code>
        /// </example>
        public static async Task<CalcRecord> ExecuteCalculationAsync(Connection connection, Calc calc, bool batch,
            Dictionary<string, object> inputs = null, Call.ResultType resultType = Call.ResultType.Mini, bool useFanOut = false, bool parallel = false, bool uploadFiles = true, bool enriched = false)
        {
            if (uploadFiles)
            {
                // File paths in the inputs are replaced by uploaded references before serialising.
                // The overload called below gets uploadFiles false so the upload happens only
                // once.
                inputs = await FileIO.FindAndUploadFiles(connection, calc, inputs, batch);
            }

            string body = "";
            if (inputs != null)
            {
                var sb = new StringBuilder();
                sb.Append("{");
                // The JSON object is built by hand so that SerialiseInput can insert raw JSON
                // strings unchanged. Commas go between entries only, so a body of "{}" results
                // from an empty dictionary.
                for (int i = 0; i < inputs.Count; i++)
                {
                    var kvp = inputs.ElementAt(i);

                    // The declared input type is looked up by name. An input the calc does not
                    // declare gets a null type and is treated as possibly holding JSON.
                    string? type = calc.Inputs.Where(x => x.Name == kvp.Key).FirstOrDefault()?.Type;
                    SerialiseInput(sb, kvp.Key, kvp.Value, type);
                    if (i != inputs.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("}");
                body = sb.ToString();
            }
            // The calc's id is passed on as calcID, so persistentCalcId stays empty and the calcId
            // query form is used.
            return await ExecuteCalculationAsync(connection,
                calc.CalcId,
                batch,
                body,
                resultType,
                useFanOut: useFanOut,
                parallel: parallel,
                uploadFiles: false,
                enriched: enriched);
        }

        /// <summary>
        /// Calls an Cyredor.Compute Calc with a calc id and a dictionary of inputs. Handles file uploads AND downloads.
        /// </summary>
        /// <remarks>
        /// Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.
        /// <br/><br/>
        /// Output data from a calc can specify which files should be downloaded, using <see cref="CalcRecordFile"/>. The output will appear under <see cref="CalcRecord.Output"/>, with the file paths replaced with the downloaded absolute file paths.
        /// </remarks>
        /// <param name="calcID">The integer <see cref="Calc.CalcId"/> of a Calc. Use either this field OR <paramref name="persistentCalcId"/>.</param>
        /// <param name="batch">If true, task id will be returned. Use <see cref="GetBatchTaskAsync(Connection, Guid)"/> with the task id to receive status updates.</param>
        /// <param name="inputs">A dictionary of inputs with a string input name as key and input data as value, e.g. from <see cref="JVM.FromJSON(string, TypeConverter[])"/></param>
        /// <param name="resultType">Mini (default) - results are returned in json. Simple - results are returned in feather/arrow format. Full - as simple, but stress, utilisation and deflections are included</param>
        /// <param name="persistentCalcId">The persistent <see cref="Calc.CalcId"/> of a Calc. Use either this field OR <paramref name="calcID"/></param>
        /// <param name="major">The major value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="minor">The minor value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="patch">The patch value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="useFanOut">Whether to use fan out execution to make the calc faster. But more compute costs.</param>
        /// <param name="parallel">Whether to use a parallel library version instead of the normal library version (if it exists).</param>
        /// <param name="uploadFiles">Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.</param>
        /// <exception cref="Exception">One of <paramref name="persistentCalcId"/> or <paramref name="calcID"/> must have a value (not null).</exception>
        /// 
        /// [EXAMPLE]
        /// <example>
        /// This example will run a force calculation:
        /// <code>
        /// var connection = new Connection("<your API key>");
        /// var inputsDictionary = new Dictionary&lt;string, object>();
        /// inputsDictionary.Add("x", 0.0);
        /// inputsDictionary.Add("y", 0.0);
        /// inputsDictionary.Add("z", -500.0);
        /// var result = await Call.ExecuteCalculationAsync(connection, persistentCalcId: "loads.point", major: 3, batch: true, inputs: inputsDictionary);
        /// </code>
        /// </example>
        public async static Task<CalcRecord> ExecuteCalculationAsync(Connection connection, int calcID = -1, bool batch = false, Dictionary<string, object>? inputs = null, Call.ResultType resultType = Call.ResultType.Mini,
            string persistentCalcId = "", int major = -1, int minor = -1, int patch = -1, bool useFanOut = false, bool parallel = false, bool uploadFiles = true, bool enriched = false)
        {
            if (uploadFiles)
            {
                // calcID -1 means unset, and calcID takes priority over persistentCalcId. With
                // uploadFiles false this check is skipped, and the body overload applies the same
                // rule when it builds the query.
                if (calcID != -1)
                {
                    inputs = await FileIO.FindAndUploadFiles(connection, calcID, inputs, batch);
                }
                else if (!string.IsNullOrEmpty(persistentCalcId))
                {
                    inputs = await FileIO.FindAndUploadFiles(connection, persistentCalcId, inputs, batch);
                }
                else
                {
                    throw new Exception("One of calcID or persistentCalcId must contain a value");
                }
            }

            string body = "";
            if (inputs != null)
            {
                var sb = new StringBuilder();
                sb.Append("{");
                for (int i = 0; i < inputs.Count; i++)
                {
                    var kvp = inputs.ElementAt(i);
                    // No calc metadata is available here, so no type is passed. A string input
                    // that parses as a JSON object or array is therefore always inserted raw.
                    SerialiseInput(sb, kvp.Key, kvp.Value);
                    if (i != inputs.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("}");
                body = sb.ToString();
            }

            return await ExecuteCalculationAsync(connection,
                calcID,
                batch,
                body,
                resultType,
                persistentCalcId,
                major,
                minor,
                patch,
                useFanOut,
                parallel,
                uploadFiles: false,
                enriched: enriched);
        }

        /// <summary>
        /// Handles serialising input values to valid api JSON
        /// </summary>
        private static void SerialiseInput(StringBuilder sb, string key, object? value, string? type = null)
        {
            // The key is serialised so that quotes and escapes in input names still give valid
            // JSON.
            var formattedKey = JsonConvert.SerializeObject(key);
            sb.Append($"{formattedKey}: ");

            // we make an exception for certain data types, to avoid having to deserialize in python if none of the inputs are actual arrays
            var appendNormal = true;
            // Inputs declared as System.String (any case) are always serialised as JSON strings.
            // Otherwise a string holding a JSON object or array would be sent unquoted.
            if (type == null || type.ToLower() != "system.string")
            {
                // string inputs might be serialised lists, but we dont want to parse them
                // try to parse to json, make sure it is a json object (first char is {) - if so just pass the string directly
                // if not, serialise normally
                // if json is invalid, just serialise normally
                if (value is string strValue)
                {
                    try
                    {
                        JToken token = JToken.Parse(strValue);
                        // Only objects and arrays are inserted raw. A string such as "5" or "true"
                        // parses to a JValue and is still sent quoted, as "\"5\"".
                        if (token is JObject || token is JArray)
                        {
                            appendNormal = false;
                            sb.Append(strValue);
                        }
                    }
                    catch (JsonReaderException)
                    {
                        // pass
                    }
                }
                else if (value is List<object> valueList)
                {
                    // a list - might be a serialised list of objects EG [{"x":0, ...}, ...]
                    // check first item of list
                    try
                    {
                        // Only the first item is checked. If it parses as a JSON object or array,
                        // every item is joined raw, e.g. ["{\"x\":0}", "{\"x\":1}"] becomes
                        // [{"x":0}, {"x":1}].
                        if (valueList != null && valueList.Count > 0)
                        {
                            // first item
                            var firstItem = valueList[0];
                            // check if string
                            if (firstItem is string firstItemStr)
                            {
                                // try to parse into json
                                JToken token = JToken.Parse(firstItemStr);
                                if (token is JObject || token is JArray)
                                {
                                    // string is json array or object - uninedntitonally serialised array of objects of unknown type
                                    // join strings with , and wrap in [ ]
                                    appendNormal = false;
                                    // Later items are inserted without any check, so a non-JSON
                                    // string among them would make the body invalid.
                                    sb.Append("[" + string.Join(", ", valueList) + "]");
                                }
                            }
                        }
                    }
                    catch (JsonReaderException)
                    {
                        // pass
                    }
                }
            }
            // append the normal, JSON representation of the value, if not a string
            if (appendNormal)
            {
                // This is also reached when the first list item is not a string or does not parse,
                // so those lists are serialised normally.
                sb.Append(JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Calls an Cyredor.Compute Calc with a json representation of inputs. Handles file uploads AND downloads.
        /// </summary>
        /// <remarks>
        /// Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.
        /// <br/><br/>
        /// Output data from a calc can specify which files should be downloaded, using <see cref="CalcRecordFile"/>. The output will appear under <see cref="CalcRecord.Output"/>, with the file paths replaced with the downloaded absolute file paths.
        /// </remarks>
        /// <param name="calcID">The integer <see cref="Calc.CalcId"/> of a Calc. Use either this field OR <paramref name="persistentCalcId"/>.</param>
        /// <param name="batch">If true, task id will be returned. Use <see cref="GetBatchTaskAsync(Connection, Guid)"/> with the task id to receive status updates.</param>
        /// <param name="body">A JSON representation of the input data, e.g. {"x": 0, "y": 0, "z": -500}"</param>
        /// <param name="resultType">Mini (default) - results are returned in json. Simple - results are returned in feather/arrow format. Full - as simple, but stress, utilisation and deflections are included</param>
        /// <param name="persistentCalcId">The persistent <see cref="Calc.CalcId"/> of a Calc. Use either this field OR <paramref name="calcID"/></param>
        /// <param name="major">The major value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="minor">The minor value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="patch">The patch value of a <see cref="Calc.Version"/>. If not present, calc with the latest version will be used.</param>
        /// <param name="useFanOut">Whether to use fan out execution to make the calc faster. But more compute costs.</param>
        /// <param name="parallel">Whether to use a parallel library version instead of the normal library version (if it exists).</param>
        /// <param name="uploadFiles">Input files will automatically be parsed out - simply add the absolute file paths to your inputs and this function will upload them.</param>
        /// <exception cref="Exception">One of <paramref name="persistentCalcId"/> or <paramref name="calcID"/> must have a value (not null).</exception>
        /// 
        /// [EXAMPLE]
        /// <example>
        /// This example will run a force calculation:
        /// <code>
        /// var connection = new Connection("<your API key>");
        /// string jsonBody = "{\"x\": 0, \"y\": 0, \"z\": -9.81}";
        /// var result = await Call.ExecuteCalculationAsync(connection, persistentCalcId: "loads.point", major: 3, batch: true, body: jsonBody);
        /// </code>
        /// </example>
        public async static Task<CalcRecord> ExecuteCalculationAsync(Connection connection, int calcID = -1, bool batch = false, string? body = null, Call.ResultType resultType = Call.ResultType.Mini,
            string persistentCalcId = "", int major = -1, int minor = -1, int patch = -1, bool useFanOut = false, bool parallel = false, bool uploadFiles = true, bool enriched = false)
        {
            if (uploadFiles)
            {
                if (calcID != -1)
                {
                    body = await FileIO.FindAndUploadFiles(connection, calcID, body, batch);
                }
                else if (!string.IsNullOrEmpty(persistentCalcId))
                {
                    body = await FileIO.FindAndUploadFiles(connection, persistentCalcId, body, batch);
                }
                else
                {
                    throw new Exception("One of calcID or persistentCalcId must contain a value");
                }
            }

            // With batch set to true, the server returns a record carrying a task id instead of
            // the finished output.
            StringBuilder str = new StringBuilder("calcrecords");

            // calcID takes priority. persistentCalcId is used only when calcID is -1, and its
            // version parts are sent even when they are -1.
            if (calcID != -1)
            {
                str.Append($"?calcId={calcID}");
            }
            else if (persistentCalcId != "")
            {
                str.Append($"/bypersistentcalcid?persistentcalcid={Uri.EscapeDataString(persistentCalcId)}&major={major}&minor={minor}&patch={patch}");
            }
            else
            {
                throw new Exception("Must provide either a calcID or persistentCalcId");
            }

            // The first parameter is always added with '?' above, so every parameter here starts
            // with '&'.
            str.Append($"&jobNumber={connection.JobNumber}&isBatch={batch}&client={Uri.EscapeDataString(connection.ClientName ?? "")}&resultType={resultType.ToString().ToLower()}&useFanOut={useFanOut}&parallel={parallel}&enriched={enriched}");

            // A null body becomes an empty string, which makes GenericAsync infer a GET instead of
            // a POST.
            if (body == null)
            {
                body = string.Empty;
            }

            return JsonConvert.DeserializeObject<CalcRecord>(await GenericAsync(connection, str.ToString(), body))!;
        }

        /// <summary>
        /// Gets a <see cref="User"/> on a given Cyredor.Compute server, from the user's email
        /// </summary>
        public static async Task<User> GetUserAsync(Connection connection, string userEmail)
        {
            // The email is added to the path without escaping.
            string endpoint = $"users/" + userEmail;
            return JsonConvert.DeserializeObject<User>(await GenericAsync(connection, endpoint))!;
        }

        /// <summary>
        /// Gets a list of <see cref="List{User}"/> on a given Cyredor.Compute server.
        /// </summary>
        /// <returns>A <see cref="List{User}"/> object.</returns>
        public static async Task<List<User>> GetUsersAsync(Connection connection)
        {
            string endpoint = $"users";
            return JsonConvert.DeserializeObject<List<User>>(await GenericAsync(connection, endpoint))!;
        }

        /// <summary>
        /// Gets an Cyredor.Compute <see cref="LibraryVersion"/> object.
        /// </summary>
        /// <param name="libraryId">Integer Id of a library. If you are unsure which library to use, call <see cref="GetLibrariesAsync(Connection, bool)"/></param>
        ///<param name="library">Pass true to include all data of the <see cref="Library"/> the <see cref="LibraryVersion"/> belongs to.</param>
        ///<param name="calcs">Pass true to include all <see cref="Calc"/> objects that belong to the <see cref="LibraryVersion"/>.</param>
        ///<param name="io">If <paramref name="calcs"/> is also true, pass true to additionally include the Inputs and Outputs of every <see cref="Calc"/> returned.</param>
        /// <returns>An <see cref="LibraryVersion"/> object.</returns>
        public static async Task<LibraryVersion> GetLibraryVersionAsync(Connection connection, int libraryId, bool library = false, bool calcs = false, bool io = false)
        {
            var endpoint = $"libraryversions/{libraryId}";


            // firstArgument is true because this endpoint has no query string yet, so the fields
            // list is added with '?'.
            endpoint = LibraryFields(endpoint, library, calcs, io, true);

            return JsonConvert.DeserializeObject<LibraryVersion>(await GenericAsync(connection, endpoint))!;
        }


        /// <summary>
        /// Gets an Cyredor.Compute :class:`LibraryVersion` object.
        /// </summary>
        /// <param name="libraryId">Integer Id of a library. If you are unsure which library to use, call <see cref="GetLibrariesAsync(Connection, bool)"/></param>
        /// <param name="versionString">Exact name of Major.Minor for a publish version, e.g. 1.1 or full name with Major.Minor.Patch-Prerelease, e.g. 1.0.0-dev.1 </param>
        /// <param name="verbose">Determines whether detailed exception messages are returned. Default is true.</param>
        ///<param name="library">Pass true to include all data of the <see cref="Library"/> the <see cref="LibraryVersion"/> belongs to.</param>
        ///<param name="calcs">Pass true to include all <see cref="Calc"/> objects that belong to the <see cref="LibraryVersion"/>.</param>
        ///<param name="io">If <paramref name="calcs"/> is also true, pass true to additionally include the Inputs and Outputs of every <see cref="Calc"/> returned.</param>
        /// <remarks>
        /// Gets the <see cref="LibraryVersion"/> data for <paramref cref="LibraryId"/> with <paramref name="versionString"/>.Must provide LibraryId, those you don't specify major,minor or patch it will return latest version only.
        /// </remarks>
        /// <returns>An <see cref="LibraryVersion"/> object.</returns>
        public static async Task<LibraryVersion> GetLibraryVersionByVersionStringAsync(Connection connection, int libraryId, string versionString,
            bool library = false, bool calcs = false, bool io = false, bool verbose = false)
        {
            var endpoint = "libraryversions/byVersionString";

            //Url encoded version string to work with spaces, etc
            string encodedVersionString = Uri.EscapeDataString(versionString);

            // The version string is escaped because it may contain spaces or '+'. libraryId and
            // the bool values need no escaping.
            endpoint += $"?libraryId={libraryId}&versionString={encodedVersionString}&verbose={verbose}";

            endpoint = LibraryFields(endpoint, library, calcs, io, false);

            return JsonConvert.DeserializeObject<LibraryVersion>(await GenericAsync(connection, endpoint))!;
        }

        /// <summary>
        /// Appends the requested fields to the endpoint's query string.
        /// </summary>
        private static string LibraryFields(string endpoint, bool library = false, bool calcs = false, bool io = false, bool firstArgument = false)
        {
            // When no flag is set, the endpoint comes back unchanged and no fields parameter is
            // added. Otherwise e.g. library and io give "fields=library,io".
            if (library || calcs || io)
            {
                var fields = new List<string>();
                if (library)
                {
                    fields.Add("library");
                }
                if (calcs)
                {
                    fields.Add("calcs");
                }
                if (io)
                {
                    fields.Add("io");
                }
                if (firstArgument)
                    endpoint += "?";
                else
                    endpoint += "&";

                endpoint += $"fields=";
                endpoint += string.Join(",", fields);
            }

            return endpoint;
        }

        /// <summary>
        /// Gets a <see cref="List{LibraryVersion}"/> on a given Cyredor.Compute server using the specified library id.
        /// <br/><br/>
        /// [Data filtering]
        /// <para>Library versions are returned in decending order using the library version id. So the limit returns the last record, last 2 records etc.</para>
        /// <para>Optionaly the limit, and the publishingStatus can be specified.Library versions with pre-released are not normally inclided.</para>
        /// </summary>
        /// <param name="libraryId">Integer Id of a library. If you are unsure which library to use, call <see cref="GetLibrariesAsync(Connection, bool)"/></param>
        /// <param name="limit">Limit the number of libraries returned, default is 1 (the latest). returned in descending order of ids i.e start at the end.</param>
        ///<param name="library">Pass true to include all data of the <see cref="Library"/> the <see cref="LibraryVersion"/> belongs to.</param>
        ///<param name="calcs">Pass true to include all <see cref="Calc"/> objects that belong to the <see cref="LibraryVersion"/>.</param>
        ///<param name="io">If <paramref name="calcs"/> is also true, pass true to additionally include the Inputs and Outputs of every <see cref="Calc"/> returned.</param>
        /// <param name="status"><see cref="PublishingStatus"/> objects have three states.</param>
        /// <param name="prerelease">if you want to check that there are no unpublished library versions processing.</param>
        /// <remarks>
        /// Gets <see cref="LibraryVersion"/> details for a library with the provide <paramref name="status"/> and <paramref name="limit"/> and LibraryId.
        /// </remarks>
        /// <returns>A <see cref="List{LibraryVersion}"/> object.</returns>
        public static async Task<List<LibraryVersion>> GetLibrariesVersionsAsync(Connection connection, int libraryId, int limit = 1, bool library = false, bool calcs = false, bool io = false, PublishingStatus status = PublishingStatus.Published, bool prerelease = false)
        {
            var endpoint = "libraryversions";

            endpoint += $"?libraryid={libraryId}";
            endpoint += $"&limit={limit}";
            endpoint += $"&prerelease={prerelease}";
            // The status is sent as its integer value; see PublishingStatus.
            endpoint += $"&status={(int)status}";

            endpoint = LibraryFields(endpoint, library, calcs, io, false);


            return JsonConvert.DeserializeObject<List<LibraryVersion>>(await GenericAsync(connection, endpoint))!;

        }

        /// <summary>
        /// Gets an Cyredor.Compute <see cref="Library"/> object.
        /// </summary>
        /// <param name="libraryId">Integer Id of a library. If you are unsure which library to use, call <see cref="GetLibrariesAsync(Connection, bool)"/></param>
        /// <remarks>
        /// Use this function response with:
        /// <code>
        /// var latestVersion = library.LibraryVersion.First()
        /// var myCalcs = latestVersion.Calcs
        /// </code>
        /// </remarks>
        /// <returns> A <see cref="Library"/> object.</returns>
        public static async Task<Library> GetLibraryAsync(Connection connection, int libraryId)
        {
            var endpoint = $"libraries/{libraryId}";

            return JsonConvert.DeserializeObject<Library>(await GenericAsync(connection, endpoint))!;
        }


        /// <summary>
        /// Gets a <see cref="List{Library}"/> on a given Cyredor.Compute server.
        /// </summary>
        /// <remarks>
        /// Gets all library information on server.Response can then be used with:
        /// <code>
        /// var library = libraries.First()
        /// var latestVersion = library.LibraryVersion.First()
        /// var myCalcs = latestVersion.Calcs
        /// </code>
        /// </remarks>
        /// <returns>A <see cref="List{Library}"/> object.</returns>
        public static async Task<List<Library>> GetLibrariesAsync(Connection connection, bool latestOnly = true)
        {
            var endpoint = $"libraries";
            if (latestOnly)
                endpoint += "?fields=libraryversion";

            return JsonConvert.DeserializeObject<List<Library>>(await GenericAsync(connection, endpoint))!;
        }

        /// <summary>
        /// Gets an <see cref="Calc"/> object on a given Cyredor.Compute server using the specified calcid.
        /// </summary>
        /// <param name="calcId">Integer <see cref="Calc.CalcId"/> of a Calc.</param>
        /// <param name="io">If <paramref name="io"/> is also true, pass true to additionally include the Inputs and Outputs of this <see cref="Calc"/>.</param>
        /// <returns>A <see cref="Calc"/> object.</returns>
        public static async Task<Calc> GetCalcAsync(Connection connection, int calcId, bool io = false)
        {
            // The fetch is wrapped in a local function so that CacheWrap calls it only on a miss.
            // The method name and the arguments make up the cache key, so a new parameter must
            // also be passed to CacheWrap.
            async Task<Calc> getCalcFunc()
            {
                var endpoint = $"calcs/{calcId}";

                if (io)
                    endpoint += "?fields=io";

                return JsonConvert.DeserializeObject<Calc>(await GenericAsync(connection, endpoint))!;
            }

            return await CacheController.CacheWrap(
                      getCalcFunc,
                      nameof(GetCalcAsync),
                      connection,
                      calcId, io);
        }


        /// <summary>
        /// Gets a list of <see cref="List{Calc}"/> objects.
        /// </summary>
        ///<param name="libraryVersionId">The <see cref="LibraryVersion.Id"/> to get calcs for.</param>
        /// <param name="limit">returns the last n records inserted into the database for this query. 0 if no limit i.e. get me all.</param>
        /// <param name="io">If <paramref name="io"/> is also true, pass true to additionally include the Inputs and Outputs of this <see cref="Calc"/>.</param>
        /// <returns>A <see cref="List{Calc}"/> object.</returns>
        public static async Task<List<Calc>> GetCalcsAsync(Connection connection, int libraryVersionId = 0, int limit = 0, bool io = false)
        {
            async Task<List<Calc>> getCalcsFunc()
            {
                var endpoint = $"calcs";
                endpoint += $"?libraryVersionId={libraryVersionId}";
                endpoint += $"&limit={limit}";

                if (io)
                    endpoint += "&fields=io";

                return JsonConvert.DeserializeObject<List<Calc>>(await GenericAsync(connection, endpoint))!;
            }

            // limit and io are part of the key, so the same version fetched with different options
            // is cached separately.
            return await CacheController.CacheWrap(
                      getCalcsFunc,
                      nameof(GetCalcsAsync),
                      connection,
                      libraryVersionId, limit, io);
        }


        /// <summary>
        /// Gets a <see cref="List{Calc}"/> specified by its id.
        /// </summary>
        /// <remarks>
        /// Retrieves a calc using a fixed identifier - persistent calc id is the same for different versions.
        /// The intended use case is for when major and minor versions are specified but patch isn't, in which case calc ids would differ.
        /// Fields in <paramref cref="fields"/> can be library, calcs or io
        /// </remarks>
        /// <param name="limit">returns the last n records inserted into the database for this query. 0 if no limit i.e. get me all.</param>
        /// <param name="persistentCalcId">String value (1000s sep) of a Calc.</param>
        /// <param name="latest">set to true to only return the latest version.</param>
        /// <param name="fields">comma seperated string to specify whick info to find. options are library, calcs, io. (library gets extra info about which library it belongs to)</param>
        /// <returns>A <see cref="List{Calc}"/> object.</returns>
        public static async Task<List<Calc>> GetCalcsByPersistentCalcIdAsync(Connection connection, string persistentCalcId, bool latest = true, string fields = "", int major = -1, int minor = -1, int patch = -1, int limit = 0)
        {
            // The -1 and 0 sentinels leave a parameter out, so the server decides the default. The
            // cache key still includes them.
            async Task<List<Calc>> getCalcsFunc()
            {
                StringBuilder sb = new StringBuilder("calcs/bypersistentcalcid");
                // persistentCalcId and fields are inserted without URL encoding.
                sb.Append($"?persistentCalcId={persistentCalcId}");
                sb.Append($"&latest={latest}");

                if (fields != "")
                {
                    sb.Append($"&fields={fields}");
                }

                if (major != -1)
                {
                    sb.Append($"&major={major}");
                }

                if (minor != -1)
                {
                    sb.Append($"&minor={minor}");
                }

                if (patch != -1)
                {
                    sb.Append($"&patch={patch}");
                }
                if (limit != 0)
                {
                    sb.Append($"&limit={limit}");
                }

                return JsonConvert.DeserializeObject<List<Calc>>(await GenericAsync(connection, sb.ToString()))!;
            }

            return await CacheController.CacheWrap(
                      getCalcsFunc,
                      nameof(GetCalcsByPersistentCalcIdAsync),
                      connection,
                      persistentCalcId, latest, fields, major, minor, patch, limit);
        }

        /// <summary>
        /// Gets a <see cref="List{Calc}"/> specified by its calculation unit and number. E.G. "SB/006"
        /// </summary>
        /// <param name="api">String calculation unit and number. E.G. "SB/006"</param>
        /// <param name="limit">Number of calcs to get. 0 if no limit i.e. get all</param>
        /// <returns>A <see cref="List{Calc}"/> object.</returns>
        public static async Task<List<Calc>> GetCalcsByApiAsync(Connection connection, string api, int limit = 10)
        {
            async Task<List<Calc>> getCalcsFunc()
            {
                var endpoint = "calcs/byapi";
                // The api value is not escaped. A value like "SB/006" goes into the query as it
                // is.
                endpoint = endpoint + "?api=" + api;
                endpoint += $"&limit={limit}";
                return JsonConvert.DeserializeObject<List<Calc>>(await GenericAsync(connection, endpoint))!;
            }

            return await CacheController.CacheWrap(
                      getCalcsFunc,
                      nameof(GetCalcsByApiAsync),
                      connection,
                      api, limit);
        }

        /// <summary>
        /// Gets a <see cref="List{Calc}"/> objects from a given <paramref name="calcId"/>
        /// </summary>
        /// <param name="calcId">Id of <see cref="Calc"/> to get the versions for i.e. loads in persistent_calc_id 'Point Load'</param>
        /// <param name="limit">returns the last n records inserted into the database for this query. 0 if no limit i.e. get me all.</param>
        /// <param name="prerelease">if you want to check that there are no unpublished library versions processing. If true, the call will return the specified unpublished calc.</param>
        /// <remarks>
        /// Gets a <see cref="List{Calc}"/> using <paramref name="calcId"/>
        /// </remarks>
        /// <returns>A <see cref="List{Calc}"/> object.</returns>
        public static async Task<List<Calc>> GetCalcVersionsAsync(Connection connection, int calcId, int limit = 10, bool prerelease = false)
        {
            var endpoint = $"calcs/{calcId}/versions";
            endpoint += $"?limit={limit}";
            endpoint += $"&prerelease={prerelease}";

            return JsonConvert.DeserializeObject<List<Calc>>(await GenericAsync(connection, endpoint))!;
        }

        /// <summary>
        /// Loads the calc library dll into memory.
        /// </summary>
        public async static Task WarmupByLibraryVersion(Connection connection, int libraryVersionId)
        {
            var endpoint = "libraryversions/trywarmup";
            // The doubled braces write literal braces, giving {"libraryVersionId": 12} for id 12.
            // The body is non-empty, so the call is sent as a POST.
            var body = $"{{\"libraryVersionId\": {libraryVersionId}}}";
            await GenericAsync(connection, endpoint, body);
        }

        /// <summary>
        /// Loads the calc library dll into memory.
        /// </summary>
        public async static Task WarmupByCalcId(Connection connection, int calcId)
        {
            var endpoint = "libraryversions/trywarmup";
            var body = $"{{\"calcId\": {calcId}}}";
            await GenericAsync(connection, endpoint, body);
        }


        /// <summary>
        /// Executes a list of call inputs with <see cref="CallData"/> smartly, by calling different calc records <i>in series</i> instead of one at a time.
        /// <br/><br/>
        /// See also <see cref="ExecuteCallTrainAsync"/>
        /// </summary>
        /// <param name="allCallData">List of <see cref="CallData"/></param>
        /// <param name="callConfiguration">Configuration options. <see cref="CallConfiguration"/></param>
        /// <returns>A list of <see cref="CallData"/>, with <see cref="CallData.ResultJson"/> populated</returns>
        [Obsolete("Use the 'CallTrain' approach instead")]
        public static async Task<List<CallData>> ExecuteCalculationAsync(Connection connection, List<CallData> allCallData, CallConfiguration? callConfiguration = null)
        {
            // Without a configuration, the defaults in CallConfiguration supply the batch size for
            // each result type.
            if (callConfiguration == null)
            {
                callConfiguration = new CallConfiguration();
            }

            // group by calc id
            var groups = new Dictionary<(int, Call.ResultType), List<CallData>>();
            foreach (var call in allCallData)
            {
                // Calls are grouped by calc and result type, because one batch request can target
                // only one calc with one result type.
                var key = (call.CalcId, call.ResultType);
                if (!groups.ContainsKey(key))
                {
                    groups[key] = new List<CallData>();
                }
                groups[key].Add(call);
            }

            // for each group
            foreach (var key in groups.Keys)
            {
                (var calcId, var resultType) = key;
                var callsForGroup = groups[key];
                var sameCalls = new Dictionary<CallData, List<CallData>>();

                // find calls with same inputs
                foreach (var call in callsForGroup)
                {
                    // InputsHash is a cheap first filter; DictEqual confirms a real match so that
                    // two different inputs with the same hash are not merged. This check is
                    // quadratic in the number of calls in a group.
                    var sameFlag = true;
                    foreach (var existingCall in sameCalls.Keys)
                    {
                        if (call.InputsHash == existingCall.InputsHash)
                        {
                            if (DictEqual(call.Inputs, existingCall.Inputs))
                            {
                                sameFlag = false;
                                sameCalls[existingCall].Add(call);
                                break;
                            }
                        }
                    }
                    if (sameFlag)
                    {
                        // The first call seen with a given set of inputs becomes the
                        // representative. Later matches are only copied its result below.
                        sameCalls[call] = new List<CallData>();
                    }
                }

                // do not call calcs with the same inptus twice
                var uniqueCalls = sameCalls.Keys.ToList();


                // make calls for this calc using train!

                var batchSize = callConfiguration.ResultTypeToBatchSize[resultType];
                // might be a remainder so add 1

                var batches = (uniqueCalls.Count + batchSize - 1) / batchSize;

                for (var i = 0; i < batches; i++)
                {
                    // for each batch
                    var start = Math.Max(0, i * batchSize);
                    var end = Math.Min(uniqueCalls.Count, (i + 1) * batchSize);
                    var batchData = uniqueCalls.GetRange(start, end - start);

                    // format inputs for api
                    var inputs = new Dictionary<string, List<object>>();
                    foreach (var call in batchData)
                    {
                        // The inputs are pivoted into columns, e.g. two calls with x=1 and x=2
                        // give {"x":[1,2]}. A call missing a key would shift that column against
                        // the others, so all calls should share the same keys.
                        foreach (var key2 in call.Inputs.Keys)
                        {
                            if (!inputs.ContainsKey(key2))
                            {
                                inputs[key2] = new List<object>();
                            }
                            inputs[key2].Add(call.Inputs[key2]);
                        }
                    }
                    // convert to dictionaryobject
                    var inputsDictionaryObject = new Dictionary<string, object>();
                    foreach (var key3 in inputs.Keys)
                    {
                        inputsDictionaryObject[key3] = inputs[key3];
                    }

                    // Each column is a List<object>, so SerialiseInput may insert JSON strings
                    // raw. Passing batch true makes the server run one row per column entry.
                    var response = await ExecuteCalculationAsync(connection, calcId, true, inputsDictionaryObject, resultType, parallel: false, enriched: false);
                    var results = JArray.Parse(response.Output);

                    // not sure what order the results will be in - use index
                    for (var idx = 0; idx < results.Count; idx++)
                    {
                        // Results are matched to calls by position, so the server must return them
                        // in input order. If it returned more items than calls, the lookup would
                        // throw.
                        batchData[idx].ResultJson = results[idx].ToString();
                    }
                }

                // Duplicates get their representative's result only after every batch for the
                // group is done.
                foreach (var call in sameCalls.Keys)
                {
                    if (sameCalls[call].Count() > 0)
                    {
                        foreach (var duplicateCall in sameCalls[call])
                        {
                            duplicateCall.ResultJson = call.ResultJson;
                        }
                    }
                }
            }

            foreach (var call in allCallData)
            {
                // Every call, duplicates included, has its raw JSON parsed into Result.
                call.Result = ParseResultJson(call.ResultJson);
            }

            return allCallData;
        }

        private static object ParseResultJson(string json)
        {
            // TypeNameHandling None stops "$type" properties in the response from choosing which
            // types get created.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };

            try
            {
                var result = JsonConvert.DeserializeObject<DrameZoResult>(json, settings);
                // Deserialising into DrameZoResult succeeds even for JSON with none of its
                // fields. An all-empty result is taken as a shape mismatch, and the fallback below
                // is used instead.
                if (result.DrameZoResultItems == null && result.Errors == null && result.Warnings == null && result.Remarks == null && string.IsNullOrEmpty(result.DrameZoReport) && string.IsNullOrEmpty(result.DrameZoReport_HTML))
                {
                    throw new JsonSerializationException("DrameZoResult contains no data");
                }

                //convert value fields to native types
                if (result.DrameZoResultItems != null)
                {
                    foreach (var item in result.DrameZoResultItems)
                    {
                        if (item.Value is JToken jsonValue)
                        {
                            // Item values come back as JToken and are turned into dictionaries,
                            // lists and primitives, so callers do not need Newtonsoft types.
                            item.Value = ToObject(jsonValue); //manual conversion from JToken to seems to be necesary to produce flexible results types
                        }
                    }
                }

                return result!;
            }
            catch (JsonSerializationException)
            {
                // fall back to a plain object tree
                return ToObject(JToken.Parse(json));
            }
        }

        /// <summary>
        /// Objects become Dictionary&lt;string, object?&gt;, arrays become List&lt;object?&gt;, and
        /// every other token gives its JValue's underlying value.
        /// </summary>
        static object? ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return token.Children<JProperty>()
                                .ToDictionary(prop => prop.Name,
                                              prop => ToObject(prop.Value));

                case JTokenType.Array:
                    return token.Select(ToObject).ToList();

                default:
                    return ((JValue)token).Value;
            }
        }

        private static bool DictEqual(IReadOnlyDictionary<string, object>? a, IReadOnlyDictionary<string, object>? b)
        {
            // Two nulls are equal, and null compared with a non-null dictionary is not.
            if (a == null)
            {
                return b == null;
            }
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // b is not null here when a is non-null only if the caller guarantees it. CallData
            // always sets Inputs from the constructor argument.
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var pair in a.Keys)
            {
                if (!b.ContainsKey(pair))
                {
                    return false;
                }
            }

            foreach (var pair in a.Keys)
            {
                // Values are compared with object.Equals, so nested lists or dictionaries match
                // only when they are the same instance. Such inputs are therefore never merged as
                // duplicates.
                if (!Equals(a[pair], b[pair]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
