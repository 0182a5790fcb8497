/*
 * Handles HTTP requests that run a calc, either through a locally installed library or by
 * forwarding the request to a remote server. Both POST endpoints funnel into ExecuteCalc. The
 * persistent-id endpoint first resolves its id to a single numeric calc id. ExecuteCalc runs the
 * calc locally only when the calc is stored for the chosen server, is not waiting in the download
 * queue, has no file inputs or outputs, and its library version is installed. Any other case goes
 * through FullRemote, which forwards the call and, once the response has been sent, queues the
 * calc for download. A local run records a usage row after the response completes, and an
 * exception inside the local run falls back to a remote call.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Controllers;
using Cyredor.Compute.Local.Proxy.Services;
using Cyredor.Compute.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Calc = Cyredor.Compute.Local.Models.Calc;
using ResultType = Cyredor.Compute.Connect.Call.ResultType;
using Input = Cyredor.Compute.Local.Proxy.Data.Input;
using InvokeFullInput = Cyredor.Compute.Local.Proxy.Data.InvokeFullInput;

namespace Cyredor.Compute.Local.Proxy.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class CalcRecordsController : ControllerBase
    {
        /// <summary>
        /// Every dependency is supplied by the constructor and never reassigned, so these services
        /// live as long as this controller instance.
        /// </summary>
        private readonly IProcessManager _processManager;
        private readonly ComputeLocalContext _context;
        private readonly IDownloader _downloader;
        private readonly IDownloadQueue _downloadQueue;
        private readonly IFunctionRequest _functionRequest;
        private readonly ILogger<CalcRecordsController> _logger;
        private readonly IServerHandler _serverHandler;
        private readonly IPersistentIdCache _persistentIdCache;

        public CalcRecordsController(
            ComputeLocalContext context,
            IDownloader downloader,
            IProcessManager processManager, 
            IDownloadQueue downloadQueue,
            IFunctionRequest functionRequest,
            ILogger<CalcRecordsController> logger,
            IServerHandler serverHandler,
            IPersistentIdCache persistentIdCache
            )
        {
            _context = context;
            _downloader = downloader;
            _processManager = processManager;
            _downloadQueue = downloadQueue;
            _functionRequest = functionRequest;
            _logger = logger;
            _serverHandler = serverHandler;
            _persistentIdCache = persistentIdCache;
        }
        /// <summary>
        /// Keeps only hex digits and hyphens and caps the result at 36 characters before a
        /// caller-supplied id reaches the log. For example, "abc-123&lt;script&gt;" becomes
        /// "abc-123c", because the trailing 'c' is a hex digit.
        /// </summary>
        private static string SanitizeUuidForLogging(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return "[empty]";
            
            // Only allow hexadecimal digits and hyphens (standard UUID format)
            var sanitized = new string(uuid.Where(c => 
                (c >= '0' && c <= '9') || 
                (c >= 'a' && c <= 'f') || 
                (c >= 'A' && c <= 'F') || 
                c == '-').ToArray());
            
            // Additional length restriction for log safety
            if (sanitized.Length > 36) // UUID is exactly 36 chars with hyphens
                sanitized = sanitized.Substring(0, 36);
            
            // When no characters survive filtering, this returns a fixed marker so that the log
            // entry is never blank.
            return string.IsNullOrEmpty(sanitized) ? "[invalid-uuid]" : sanitized;
        }
        [HttpPost]
        public async Task<ActionResult<CalcRecord>> PostCalcRecord(
            [FromBody] Dictionary<string, Object> body,
            int calcId,
            string client = "dramezo-local-proxy",
            string jobNumber = "0000000",
            bool isBatch = false,
            ResultType resultType = ResultType.Mini,
            bool useFanOut = false,
            bool parallel = false
            )
        {
            // Parallel execution applies only to batch bodies, so the request is rejected before
            // any lookup or execution happens.
            if(parallel && !isBatch){
                return BadRequest("Cannot use Parallel for non batch requests");
            }
            // Run the calc
            return await ExecuteCalc(body,calcId,client,jobNumber,isBatch,resultType,useFanOut,parallel); 
        }

        [HttpPost]
        [Route("byPersistentCalcId")]
        public async Task<ActionResult<CalcRecord>> PostCalcRecordByPersistentCalcId(
            [FromBody] Dictionary<string, Object> body,
            string persistentCalcId,
            string client = "",
            string jobNumber = "",
            bool isBatch = false,
            ResultType resultType = ResultType.Mini,
            bool useFanOut = false,
            int major=-1,
            int minor=-1,
            int patch=-1,
            bool parallel = false
            )
        {
            // The id is sanitised on every use because it comes straight from the query string.
            _logger.LogInformation($"HandlePost (persistent calc id): {SanitizeUuidForLogging(persistentCalcId)}");
            Print($"Persistent calc: {SanitizeUuidForLogging(persistentCalcId)}: ");
            if(parallel && !isBatch){
                return BadRequest("Cannot use Parallel for non batch requests");
            }
            // Find the calc using the persistent calcid
            string remoteServerAddress = Request.Headers["dramezo-server"]!;
            // An absent header converts to null, and IsNullOrEmpty covers that case as well as an
            // empty value, so either one selects the default server.
            if (string.IsNullOrEmpty(remoteServerAddress))
            {
                remoteServerAddress = Cyredor.Compute.Connect.Config.DefaultRemoteServer;
            }
            Connection connection = new Connection(jobNumber:jobNumber){
                ServerAddress = remoteServerAddress,
                ClientName = client
            };
            // Asks for the latest matching calc with no field filter or limit, narrowed by
            // major/minor/patch. A value of -1 is passed through unchanged for any version part
            // that was not given.
            List<Cyredor.Compute.Models.Calc> calcs = await _persistentIdCache.GetCalcsByPersistentCalcIdAsync(
                connection,
                persistentCalcId,
                latest: true,
                fields: "",
                major: major,
                minor: minor,
                patch: patch,
                limit: 0
            );
            // Zero matches and several matches are both rejected, because the persistent id must
            // map to exactly one numeric calc id before execution.
            if(calcs.Count != 1)
            {
                return BadRequest("The persistent calc id either doesn't exist, or this calc does not support execution by persistent calc id");
            }
            // client and jobNumber are passed on as received, here with defaults of "".
            // ExecuteCalc replaces only a null jobNumber, so an empty one stays empty.
            int calcId = calcs[0].CalcId;
            // Run the calc
            return await ExecuteCalc(body,calcId,client,jobNumber,isBatch,resultType,useFanOut,parallel);
        }

        private async Task<ActionResult<CalcRecord>> ExecuteCalc(
            Dictionary<string, Object> body,
            int calcId,
            string client = "dramezo-local-proxy",
            string jobNumber = "0000000",
            bool isBatch = false,
            ResultType resultType = ResultType.Mini,
            bool useFanOut = false,
            bool parallel = false
        )
        {
            // Random three-digit tag (100 to 999) that lets the log lines of one request be
            // matched to each other; it is not guaranteed to be unique.
            int no = new Random().Next(100, 1000);
            _logger.LogInformation($"{no}: HandlePost: {calcId}");
            try
            {
                Print("\npost received (proxy): ");
                string serverAddress = Request.Headers["dramezo-server"]!;
                if (serverAddress == "" || serverAddress == null)
                {
                    serverAddress = Cyredor.Compute.Connect.Config.DefaultRemoteServer;
                }
                if (jobNumber == null)
                {
                    jobNumber = "0000000";
                }
                // The server lookup runs before the local check because cached calcs are keyed by
                // both calc id and server id.
                RemoteServer remoteServer = _serverHandler.GetServer(serverAddress);

                // If the calc exists and isn't waiting to be downloaded, run the calc
                if (_context.Calcs.Any(c => c.CalcId == calcId && c.ServerId == remoteServer.ServerId) && !_downloadQueue.Contains(calcId, serverAddress))
                {
                    Calc calc = await GetCalc(calcId, remoteServer.ServerId);
                    // Calcs that have file outputs or file inputs always go remote, whatever their
                    // installation state.
                    if (calc.HasFileOutputs || calc.CheckForFileInputs())
                    {
                        return await FullRemote(JsonConvert.SerializeObject(body), calcId, client, jobNumber, isBatch, resultType, serverAddress);
                    }
                    // SingleAsync throws when there is no local library version row, or more than
                    // one. The outer catch turns that into a 400.
                    LocalLibraryVersion localLibraryVersion = await GetLocalLibraryVersion(calc); 
                    if ((InstallationStatus)localLibraryVersion.InstallationStatus == InstallationStatus.NotInstalled)
                    {
                        return await FullRemote(JsonConvert.SerializeObject(body), calcId, client, jobNumber, isBatch, resultType, serverAddress);
                    }

                    // Check the inputs provided in the body, if any are missing return an error
                    List<Input> inputs = new List<Input>();
                    // Walks the calc's declared inputs in Index order. A missing required input
                    // stops the request with a 400. A missing optional input is left out of the
                    // list. Body keys that match no declared input are ignored here but still
                    // appear in the serialized Body of the record.
                    foreach (var input in calc.Inputs.OrderBy(x => x.Index))
                    {
                        if (!body.ContainsKey(input.Name) && !input.IsOptional)
                        {
                            return BadRequest("Input " + input.Name + " is missing");
                        } 
                        else if (body.ContainsKey(input.Name))
                        {
                            Object val = body[input.Name];
                            inputs.Add(new Input()
                            {
                                Name = input.Name,
                                Value = val,
                                Type = input.Type,
                                IsOptional = input.IsOptional,
                                DefaultValue = input.DefaultValue
                            });
                        }
                    }
                    try
                    {
                        try
                        {
                            _logger.LogInformation($"{no}: Run local {calcId}");
                            var localRun = await RunLocal(inputs, calc, localLibraryVersion, body, client, jobNumber, isBatch, useFanOut, resultType, parallel);
                            _logger.LogInformation($"{no}: finish local {calcId}");
                            return localRun;
                        }finally
                        {
                            // Registered in a finally block, so the usage row is written after the
                            // response completes whether RunLocal returned normally or threw.
                            Response.OnCompleted(async () => {
                                await UpdateUsage(calc.CalcId, calc.ServerId, localLibraryVersion.LibraryVersion.LibraryId, jobNumber, client, DateTime.UtcNow);
                            });
                        }
                    }
                    catch (Exception err)
                    {
                        // This catch also receives exceptions from the remote fallback inside
                        // RunLocal, so a failed fallback is reported as a local run error.
                        PrintError(err);
                        _logger.LogError($"{no}Local, calc id: {calcId}\nrun error: {err}");
                        return new BadRequestObjectResult("Error in running calc locally");
                    }
                }
                else
                {
                    return await FullRemote(JsonConvert.SerializeObject(body),calcId, client, jobNumber, isBatch, resultType, serverAddress);
                }
            }
            catch (Exception ex)
            {
                PrintError(ex);
                _logger.LogError($"{no}: Calc error: {ex}");
                return BadRequest("Could not add remote server");
            }
        }

        /// <summary>
        /// The download is queued in OnCompleted, after the response is sent, whether the remote
        /// call succeeded or failed. Calling Set on the downloader's EWH follows each queue
        /// addition.
        /// </summary>
        private async Task<ActionResult<CalcRecord>> FullRemote(string body, int calcId, string client, string jobNumber, bool isBatch, ResultType resultType, string serverAddress)
        {
            Response.OnCompleted(async () => {
                _downloadQueue.Add(calcId, serverAddress);
                _downloader.EWH.Set();
            });
            try
            {
                _logger.LogInformation($"Run remote {calcId}");
                var rr = RunRemote(body, calcId, client, jobNumber, isBatch, resultType, serverAddress);
                _logger.LogInformation($"finish remote {calcId}");
                return rr;
            }
            catch (Exception err)
            {
                PrintError(err);
                _logger.LogError($"RunRemote, calc id: {calcId}\n error: {err}");
                // Failures whose message mentions GatewayTimeout are returned as 504, and every
                // other failure as 400.
                if (err.Message.Contains("GatewayTimeout"))
                {
                    return StatusCode(504, err.Message);
                }
                return BadRequest("Error in call to remote");
            }
        }

        private ActionResult<CalcRecord> RunRemote(string body, int calcId, string client, string jobNumber, bool isBatch, ResultType resultType, string serverAddress)
        {
            Print("run remote (proxy): ");
            Connection connection = new Connection(jobNumber:jobNumber){
                ServerAddress = serverAddress, 
                ClientName = client
            };
            // Blocks on the task with .Result. A failure therefore surfaces as an exception on
            // this thread, which is caught by whichever caller wrapped the call.
            var task = Call.ExecuteCalculationAsync(connection, calcId, isBatch, body, resultType); 
            CalcRecord response = task.Result;
            Print("Calc run (proxy): ");
            return Ok(response);
        }

        private async Task<ActionResult<CalcRecord>> RunLocal(List<Input> inputs, Calc calc, LocalLibraryVersion localLibraryVersion, Dictionary<string, object> body, string client, string jobNumber, bool isBatch, bool useFanOut, ResultType resultType, bool parallel = false)
        {
            Print("got calc (proxy): ");
            try {
                // The library's function process must be running before the body is sent, so it is
                // started here on demand.
                StartFunctionService(calc, localLibraryVersion);
                Print("process running (proxy): ");
                FunctionServiceBody serviceBody = GetBody(calc, isBatch, resultType.ToString().ToLower(), inputs, parallel);
                string response;
                // Both operands are bool, so the non-short-circuit & gives the same result as &&.
                // Fan-out applies only to batch requests and sends chunks of 10 over the library
                // version's invoke socket.
                if (isBatch & useFanOut)
                {
                    int fanoutBatchSize = 10;
                    var invokation = await _functionRequest.InvokeBatch(serviceBody, localLibraryVersion.InvokeSocketFile, fanoutBatchSize);
                    // The invoke calls return a flag and a string. On failure the string is the
                    // error text sent back in the 400; on success it is the raw output stored in
                    // the record.
                    if (!invokation.Item1) { return BadRequest(invokation.Item2); };
                    response = invokation.Item2;

                }
                else
                {
                    var invokation = await _functionRequest.InvokeSingle(localLibraryVersion, serviceBody);
                    if (!invokation.Item1) { return BadRequest(invokation.Item2); };
                    response = invokation.Item2;

                }
				Print("data received (proxy): ");
				// The record is built locally with fixed ClientId 0, UserId 1 and Count 1. Output
				// holds the function service's string response unchanged.
				CalcRecord calcRecord = new CalcRecord()
                {
                    CalcId = calc.CalcId,
                    ClientId = 0,
                    Count = 1,
                    UserId = 1,
					JobNumber = jobNumber,
					Output = response,
                    Body = JsonConvert.SerializeObject(body)
                };
				return Ok(calcRecord);
			}
            catch (TaskCanceledException err)
            {
                // A cancelled invocation, such as a timeout, is reported as 504 with no remote
                // fallback.
                return StatusCode(504, err.Message);
            }
			catch (Exception err)
            {
                // Any other local failure reruns the calc remotely against the header's server, or
                // the default server when the header is empty. Unlike FullRemote, this path does
                // not queue a download.
                _logger.LogError("RunLocal error\n" + err);
                StringValues server = Request.Headers["dramezo-server"];
                return RunRemote(JsonConvert.SerializeObject(body), calc.CalcId, client, jobNumber, isBatch, resultType, StringValues.IsNullOrEmpty(server) ? Cyredor.Compute.Connect.Config.DefaultRemoteServer : server);
            }
        }

        private void StartFunctionService(Calc calc, LocalLibraryVersion localLibraryVersion)
        {
            // Whether a process is running is checked per library version id and the calc's server
            // id. A process is started only when none is running.
            bool isRunning = _processManager.CheckProcessRunning(
                localLibraryVersion.LibraryVersionId,
                calc.ServerId);
            if (!isRunning)
            {
                _processManager.StartProcess(localLibraryVersion);
            }
        }

        private async Task<Calc> GetCalc(int id, int serverId)
        {
            // Loads the library and input navigations that GetBody and the input check read.
            // SingleAsync throws if the calc id and server id pair matches no row or several.
            return await _context.Calcs
                .Include(c => c.LibraryVersion.Library)
                .Include(c => c.Inputs)
                .Where(c => c.CalcId == id && c.ServerId == serverId).SingleAsync();
        }

        private async Task<LocalLibraryVersion> GetLocalLibraryVersion(Calc calc)
        {
            return await _context.LocalLibraryVersions
                .Where(lv =>
                    lv.LibraryVersionId == calc.LibraryVersion.LibraryVersionId && lv.ServerId == calc.ServerId).SingleAsync();
        }

        private FunctionServiceBody GetBody(Calc calc, bool isBatch, string resultType, List<Input> inputs, bool parallel = false)
        {
            // Splits the dotted full name into a type and a member. For example,
            // "Lib.Geometry.Area" gives MethodName "Area" and TypeName "Lib.Geometry". For a
            // constructor, TypeName is the whole full name. A name with no dot gives an empty
            // TypeName for non-constructors.
            string[] parts = calc.Fullname.Split(".");
            FunctionServiceBody serviceBody = new FunctionServiceBody()
            {
                AssemblyName = calc.LibraryVersion.Library.Assembly,
                IsConstructor = calc.IsCtor,
                IsStatic = calc.IsStatic,
                MethodName = parts.Last(),
                TypeName = calc.IsCtor ? calc.Fullname : string.Join(".", parts.Take(parts.Length - 1)),
                IsBatch = isBatch,
                ResultType = resultType,
                Inputs = inputs,
                AllCalcInputs = calc.Inputs.OrderBy(x => x.Index).Select(i => new InvokeFullInput(i)).ToList(),
                Parallel = parallel
            };
			return serviceBody;
        }

		private void Print(string message)
		{
		}

		private void PrintError(Exception err)
		{
		}

        #region Usage

        /// <summary>
        /// Writes one usage row per local execution, with an empty Username. It is saved on this
        /// controller's context after the response has completed.
        /// </summary>
        private async Task UpdateUsage(int calcId, int serverId, int libraryId, string jobNumber, string clientName, DateTime dateUsed)
        {
            LocalLibraryUsage record = new LocalLibraryUsage()
            {
                CalcId = calcId,
                LibraryId = libraryId,
                ServerId = serverId,
                JobNumber = jobNumber,
                DateUsed = dateUsed,
                Username = string.Empty,
                ClientName = clientName
            };
            await _context.LocalLibraryUsage.AddAsync(record);
            await _context.SaveChangesAsync();
        }


        #endregion


	}
}
