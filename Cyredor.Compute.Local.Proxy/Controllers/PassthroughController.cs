/*
 * Forwards unmatched requests to the remote server. The action only does work when the response
 * status is already 404, as it is when status-code re-execution routes the request here. It
 * rebuilds the original path and query and strips a leading "/api/". It then sends the same method
 * and body to the server named in the "dramezo-server" header, or to the connection's default. The
 * remote JSON comes back as a 200, or a 400 if the call or the parsing throws.
 */
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Diagnostics;

namespace Cyredor.Compute.Local.Proxy.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class PassthroughController : Controller
    {
        private readonly ILogger<PassthroughController> _logger;

        public PassthroughController(ILogger<PassthroughController> logger)
        {
            _logger = logger;
        }

        [HttpPost]
        [HttpGet]
        public async Task<IActionResult> HandlePassthrough()
        {
            if (Response.StatusCode == 404)
            {
                _logger.LogInformation("HandlePassthrough 404");

                var connection = new Connect.Connection();

                //Check header for server details.
                string? serverAddress = Request.Headers["dramezo-server"];

                if (serverAddress != "" && serverAddress != null)
                {
                    connection.ServerAddress = serverAddress;
                }

                var statusCodeReExecuteFeature = HttpContext.Features.Get<IStatusCodeReExecuteFeature>();

                // The original path and query come from the re-execution feature and are null when
                // the request was not re-executed.
                string path = statusCodeReExecuteFeature?.OriginalPath;
                string queryString = statusCodeReExecuteFeature?.OriginalQueryString;
                path = path + queryString;

                string requestDataString;
                StreamReader sr = new StreamReader(Request.Body);
                requestDataString = await sr.ReadToEndAsync();

                // Any method other than GET, POST or PATCH maps to the default value of the call
                // type enum.
                Connect.CallType calltype = Request.Method switch
                {
                    "GET" => Connect.CallType.GET,
                    "POST" => Connect.CallType.POST,
                    "PATCH" => Connect.CallType.PATCH,
                    _ => default
                };

                if (path.StartsWith("/api/"))
                {
                    // This drops the first five characters, so "/api/calcs?id=2" becomes
                    // "calcs?id=2".
                    path = path[5..^0];
                }

                try
                {
                    var responseString = await Connect.Call.GenericAsync(connection, path, requestDataString, calltype);

                    // The response is deserialised without a target type, so JSON of any shape is
                    // returned as it is.
                    var object1 = Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);
                    return Ok(object1);
                }
                catch (Exception e)
                {
                    _logger.LogError($"PassthroughError: {e}");
                    return BadRequest();
                }

            }
            else
            {
                _logger.LogError("Error in HandlePassthrough");
            }

            return Ok("not 404, but did something");
        }
    }

    class Data
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
