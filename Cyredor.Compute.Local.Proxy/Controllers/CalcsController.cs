/*
 * Provides a GET endpoint that looks up calcs by persistent calc id through the persistent-id
 * cache and returns the list unchanged. The query is sent to the server named in the
 * dramezo-server header, or to the default remote server.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Services;
using Cyredor.Compute.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Calc = Cyredor.Compute.Models.Calc;

namespace Cyredor.Compute.Local.Proxy.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class CalcsController : Controller
    {
        private readonly IPersistentIdCache _persistentIdCache;

        public CalcsController(IPersistentIdCache persistentIdCache)
        {
            _persistentIdCache = persistentIdCache;
        }

        [HttpGet("bypersistentcalcid")]
        public async Task<ActionResult<IEnumerable<Calc>>> GetCalcsByPersistentCalcId(
            string persistentCalcId,
            bool latest = true,
            string fields = "",
            int major = -1,
            int minor = -1,
            int patch = -1,
            int limit = 0
            )
        {
            // A null or empty id is rejected with a bare 400 before any cache or server call.
            if(string.IsNullOrEmpty(persistentCalcId)){
                return BadRequest();
            }
            string remoteServerAddress = Request.Headers["dramezo-server"]!;
            if (string.IsNullOrEmpty(remoteServerAddress))
            {
                remoteServerAddress = Cyredor.Compute.Connect.Config.DefaultRemoteServer;
            }
            // Only the server address is set on this connection, so no client name or job number
            // goes with the lookup.
            Connection connection = new Connection()
            {
                ServerAddress = remoteServerAddress
            };
            List<Calc> calcs = await _persistentIdCache.GetCalcsByPersistentCalcIdAsync(
                connection,
                persistentCalcId,
                latest,
                fields,
                major,
                minor,
                patch,
                limit
            );
            // The list is returned as-is, so an empty result is still a 200.
            return Ok(calcs);
        }
        
    }
}
