/*
 * Sends invoke requests as JSON HTTP POSTs to a function process that listens on a Unix domain
 * socket. Each public method builds its own HttpClient, whose handler dials the socket path for
 * every connection, and disposes the client when done. InvokeSingle posts one body. InvokeBatch
 * splits every input array of a body into up to fanOut chunks, posts the sub-bodies concurrently
 * and stitches their JSON array replies back into one array in sub-batch order. TryWarmup posts a
 * warming signal and hands back the raw response.
 */
using System.Net.Sockets;
using Cyredor.Compute.Local.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using Input = Cyredor.Compute.Local.Proxy.Data.Input;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public class FunctionRequest : IFunctionRequest
    {
        /// <summary>
        /// Relative path, resolved against the client's placeholder base address on every POST.
        /// </summary>
        private string _invokeEndpoint = "/invoke";

        /// <summary>
        /// The connect callback ignores the request's host and port and always connects to the
        /// given socket path, so the base address only has to be a valid absolute URI. The
        /// 15-minute timeout applies to each whole request, including time spent waiting for a
        /// long-running invocation.
        /// </summary>
        private HttpClient GetClient(string UnixSocketPath)
        {
            string uri = "http://localhost"; // don't change this - required for the http client to start  
            SocketsHttpHandler socketsHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                    var endpoint = new UnixDomainSocketEndPoint(UnixSocketPath);

                    await socket.ConnectAsync(endpoint).ConfigureAwait(false);

                    // The stream owns the socket, so disposing the connection closes it.
                    return new NetworkStream(socket, true);
                },
                SslOptions = null // this needs to be null
            };

            HttpClient httpClient = new HttpClient(socketsHandler)
            {
                BaseAddress = new Uri(uri),
                Timeout = TimeSpan.FromMinutes(15),
            };
            return httpClient;
        }

        public async Task<Tuple<bool,string>> InvokeSingle(LocalLibraryVersion libraryVersion, FunctionServiceBody body)
        {
            using HttpClient client = GetClient(libraryVersion.InvokeSocketFile);
            StringContent content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"); ;
            HttpResponseMessage response = await client.PostAsync(_invokeEndpoint, content);

            string responseBody;
            responseBody = await response.Content.ReadAsStringAsync(); // get the data from the response message
            // The body is read before the status check, so on failure the caller gets the function
            // process's error text.
            if (!response.IsSuccessStatusCode)
            {
                return new Tuple<bool, string>(false, responseBody);
            }

            return new Tuple<bool, string>(true, responseBody);
        }

        public async Task<Tuple<bool,string>> InvokeBatch(FunctionServiceBody body, string socketPath, int fanOut)
        {
            // Split the list into smaller sub lists that will be run in parallel
            List<FunctionServiceBody> subBatches = SplitInvokeBodyBatch(body, fanOut);
            StringBuilder? results = null;

            // create the client
            using HttpClient client = GetClient(socketPath);

            // ToList starts every POST at once on the shared client. The loop below then awaits
            // them one by one in list order, which keeps the merged results in sub-batch order.
            var tasks = subBatches.Select(x =>
            {
                string serialised = JsonConvert.SerializeObject(x);
                StringContent content = new StringContent(serialised);
                return client.PostAsync(_invokeEndpoint, content);

            }).ToList();

            for (int i = 0; i < tasks.Count; i++)
            {
                var task = tasks[i];
                HttpResponseMessage response = await task;

                string resTxt;
                resTxt = await response.Content.ReadAsStringAsync(); // get the data from the response message
                if (!response.IsSuccessStatusCode)
                {
                    // The first failing sub-batch in list order decides the outcome: its body is
                    // returned and no replies are merged.
                    return new Tuple<bool, string>(false, resTxt);
                }

                if (i == 0)
                {
                    // Capacity is estimated as the first reply's length times the number of
                    // sub-batches, plus 5000. The builder grows if the replies turn out larger.
                    results = new StringBuilder(resTxt.Length * subBatches.Count + 5000);
                    results.Append("[");
                }
                else
                {
                    results.Append(",");
                }
                // Each reply is taken to be a JSON array: its first and last characters are
                // dropped and the contents are joined with commas. For example, replies [1,2] and
                // [3] become [1,2,3].
                results.Append(resTxt, 1, resTxt.Length - 2);
            }
            // With no sub-batches, the result is an empty list.
            results ??= new StringBuilder("[");
            results.Append("]");

            return new Tuple<bool, string>(true, results.ToString());
        }

        /// <summary>
        /// The warm-up body names the library's assembly with a type that, per the comment below,
        /// does not exist, and sets IsWarmingSignal. The response is returned undisposed, so the
        /// caller owns it.
        /// </summary>
        public async Task<HttpResponseMessage> TryWarmup(LibraryVersion version, LocalLibraryVersion libraryVersion)
        {
            using HttpClient client = GetClient(libraryVersion.InvokeSocketFile);

            var body = new Proxy.Data.InvokeBody()
            {
                AssemblyName = version.Library.Assembly,
                TypeName = "dramezodummyxxxyyyzzz", // this class does not exist
                IsWarmingSignal = true,
            };

            var serialised = JsonConvert.SerializeObject(body);
            HttpResponseMessage response = await client.PostAsync(_invokeEndpoint, new StringContent(serialised));
            return response;
        }

        /// <summary>
        /// Splits horizontally: each input's array is cut into chunks, and sub-body k receives
        /// chunk k of every input, so item j of one input stays with item j of the others. For
        /// example, two inputs of 5 items with fanOut 2 give chunks of 3 and 2, so sub-body 0 holds
        /// items 0-2 of both inputs and sub-body 1 holds items 3-4.
        /// </summary>
        private List<FunctionServiceBody> SplitInvokeBodyBatch(FunctionServiceBody batch, int fanOut)
        {
            // Algorithm for horizontal splitting
            List<FunctionServiceBody>? bodies = null;

            for (int i = 0; i < batch.Inputs.Count; i++)
            {
                Input input = batch.Inputs[i];
                // Every input value must be a JArray, or the cast throws.
                JArray list = (JArray)input.Value;

                List<JArray> lists = Split(list, fanOut);

                for (int sP = 0; sP < lists.Count; sP++)
                {
                    // Sub-bodies are created on first use, one per chunk of the first input that
                    // yields chunks. Each copies every invocation setting except Inputs.
                    if (bodies == null)
                    {
                        bodies = new List<FunctionServiceBody>(lists.Count);
                        for (int ssP = 0; ssP < lists.Count; ssP++)
                        {
                            FunctionServiceBody subBatch = new FunctionServiceBody();

                            subBatch.AssemblyName = batch.AssemblyName;
                            subBatch.IsBatch = batch.IsBatch;
                            subBatch.IsConstructor = batch.IsConstructor;
                            subBatch.IsStatic = batch.IsStatic;
                            subBatch.IsWarmingSignal = batch.IsWarmingSignal;
                            subBatch.MethodName = batch.MethodName;
                            subBatch.ResultType = batch.ResultType;
                            subBatch.TypeName = batch.TypeName;

                            bodies.Add(subBatch);
                        }
                    }
                    FunctionServiceBody subBody = bodies[sP];



                    // Inputs is pre-filled with one empty Input per original input, so index i can
                    // be assigned directly and input order is kept.
                    if (subBody.Inputs == null)
                    {
                        subBody.Inputs = new List<Input>(batch.Inputs.Count);
                        for (int ssP = 0; ssP < batch.Inputs.Count; ssP++)
                        {
                            subBody.Inputs.Add(new Input());
                        }
                    }
                    subBody.Inputs[i].Name = input.Name;
                    subBody.Inputs[i].Type = input.Type;
                    subBody.Inputs[i].Value = lists[sP];
                }


            }

            // Empty when the batch has no inputs or no items.
            return bodies ?? new List<FunctionServiceBody>();
        }


        /// <summary>
        /// Chunk size is the ceiling of count divided by groupCount, and chunks are filled in
        /// order, so there can be fewer chunks than groupCount. For example, 10 items into 4 gives
        /// size 3 and chunks of 3, 3, 3 and 1, while 4 items into 3 gives size 2 and only two
        /// chunks. An empty array yields no chunks.
        /// </summary>
        private List<JArray> Split(JArray list, int groupCount)
        {
            int groupCounter = 0;
            int minSize = (int) Math.Ceiling((double) list.Count / groupCount);

            List<JArray> splitLists = new List<JArray>();


            while (groupCounter < list.Count)
            {
                JArray subList = new JArray();
                while (subList.Count < minSize && groupCounter < list.Count)
                {
                    subList.Add(list[groupCounter++]);
                }
                if (subList.Count > 0)
                {
                    splitLists.Add(subList);
                }

            }

            return splitLists;
        }
    }
}
