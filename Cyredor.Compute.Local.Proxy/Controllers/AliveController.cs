using Microsoft.AspNetCore.Mvc;

namespace Cyredor.Compute.Local.Proxy.Controllers;
/// <summary>
/// Answers HEAD requests so callers can check that the service is alive
/// </summary>
[Route("[controller]")]
public class AliveController : Controller 
{
    /// <summary>
    /// HEAD only: returns 200 with an empty body.
    /// </summary>
    [HttpHead]
    public ActionResult HandleHead() 
    {
        return Ok();
    }
}
