/*
 * Warms up a library version so that it is ready to run functions, either locally or through the
 * remote server. A request must name exactly one of a calculation id or a library version id, and
 * a calculation id is first mapped to its version through the local database. If that version
 * exists locally, the controller finds the local install for the server named in the
 * "dramezo-server" header or the default server. It starts that install's process if needed and
 * sends it a warmup request. If the version does not exist locally, the remote server is asked to
 * warm up, and a calculation id is queued so the library gets downloaded.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;
using Cyredor.Compute.Local.Proxy.Services;
using Microsoft.EntityFrameworkCore;

namespace Cyredor.Compute.Local.Proxy.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LibraryVersionsController : ControllerBase
    {
        private readonly ComputeLocalContext _context;
        private readonly IDownloader _downloader;
        private readonly IDownloadQueue _downloadQueue;
        private readonly IProcessManager _processManager;
        private readonly IFunctionRequest _functionRequest;
        private readonly ILogger<LibraryVersionsController> _logger;

        public LibraryVersionsController(
            ComputeLocalContext context,
            IDownloader downloader,
            IDownloadQueue downloadQueue,
            IProcessManager processManager,
            IFunctionRequest functionRequest,
            ILogger<LibraryVersionsController> logger
            )
        {
            _context = context;
            _downloader = downloader;
            _downloadQueue = downloadQueue;
            _processManager = processManager;
            _functionRequest = functionRequest;
            _logger = logger;
        }

        [HttpPost("trywarmup")]
        public async Task<ActionResult> TryWarmupLibraryVersion(WarmupCommandBody commandBody)
        {
            _logger.LogInformation("trywarmup");
            //Check header for server details.
            string? serverAddress = Request.Headers["dramezo-server"];

            // The connection takes the header address only when one is given, while serverAddress
            // below falls back to the configured default for the queue and the server lookup.
            var connection = new Connect.Connection();

            if (!string.IsNullOrEmpty(serverAddress))
            {
                connection.ServerAddress = serverAddress;
            }

            if (serverAddress == "" || serverAddress == null)
            {
                serverAddress = Connect.Config.DefaultRemoteServer;
            }

            LibraryVersion? version = null;
            if (commandBody == null)
            {
                return BadRequest("One of CalcId or LibraryVersionId must be supplied");
            }

            // Exactly one id must be positive: CalcId 7 with LibraryVersionId 0 passes, while 0
            // and 0, or 7 and 3, are rejected.
            if (commandBody.CalcId <= 0 && commandBody.LibraryVersionId <= 0)
            {
                return BadRequest("One of CalcId or LibraryVersionId must be supplied");
            }
            if (commandBody.CalcId > 0 && commandBody.LibraryVersionId > 0)
            {
                return BadRequest("Only one of CalcId or LibraryVersionId must be supplied");
            }

            if (commandBody.CalcId > 0)
            {
                _logger.LogInformation("warmup " + commandBody.CalcId);
                // FirstOrDefault yields 0 when the calculation is not in the local database, so
                // version stays null and the remote branch runs.
                commandBody.LibraryVersionId = _context.Calcs.Where(x => x.CalcId == commandBody.CalcId).Select(x => x.LibraryVersionId).FirstOrDefault();
            }
            if (commandBody.LibraryVersionId > 0)
            {
                _logger.LogInformation("warmup " + commandBody.LibraryVersionId);
                version = await _context.LibraryVersions.Include(x => x.Library).FirstOrDefaultAsync(x => x.LibraryVersionId == commandBody.LibraryVersionId);
            }

            if (version == null) //library not available locally
            {
                _logger.LogInformation("warmup remote");
                // The download queue works with calculation ids, so a request by version id queues
                // the first calculation the remote server lists for that version.
                var calcId = -1;
                if (commandBody.CalcId > 0)
                {
                    var listTask = Connect.Call.WarmupByCalcId(connection, commandBody.CalcId);
                    calcId = commandBody.CalcId;
                }
                else if (commandBody.LibraryVersionId > 0)
                {
                    var listTask = Connect.Call.WarmupByLibraryVersion(connection, commandBody.LibraryVersionId);
                    var calcs = await Connect.Call.GetCalcsAsync(connection, commandBody.LibraryVersionId);
                    calcId = calcs[0].CalcId;
                }

                //can't do the download step immediately as it's not the local library version id
                _downloadQueue.Add(calcId, serverAddress);
                _downloader.EWH.Set();

                return Ok();
            }
            else
            {
                _logger.LogInformation("warmup local");
                // Both the server row, matched by its URL, and a local install of the version must
                // exist, and if either is missing the request gets a 400.
                var server = await _context.RemoteServers.Where(s => s.ServerUrl == serverAddress).FirstOrDefaultAsync();
                var localLibraryVersion = await _context.LocalLibraryVersions.Where(l => l.LibraryVersionId == version.LibraryVersionId).FirstOrDefaultAsync();
                if (server == null || localLibraryVersion == null)
                {
                    return BadRequest("The library version is not installed for this server");
                }

                if (!_processManager.CheckProcessRunning(localLibraryVersion.LibraryVersionId, server.ServerId))
                {
                    _processManager.StartProcess(localLibraryVersion);
                }

                var response = await _functionRequest.TryWarmup(version, localLibraryVersion);

                var content = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    return Ok();
                }

                // These two error texts from the warmup call are treated as success, just like a
                // success status code; any other failure returns its body as a 400.
                if (content.Contains("Type dramezodummyxxxyyyzzz not found"))
                {
                    return Ok();
                }

                if (content.Contains("Value cannot be null"))
                {
                    return Ok();
                }

                return BadRequest(content);
            }
        }
    }
}
