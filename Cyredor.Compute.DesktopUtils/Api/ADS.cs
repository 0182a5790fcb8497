using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils.Data;
using Newtonsoft.Json;

namespace Cyredor.Compute.DesktopUtils.Api;

/// <summary>
/// The job directory search, through the compute API.
/// </summary>
public static class ADS
{
    /// <summary>
    /// The jobs matching the phrase, or null when the search fails.
    /// </summary>
    public static async Task<List<Job>> GetJobs(string phrase)
    {
        try
        {
            return JsonConvert.DeserializeObject<List<Job>>(await Call.GenericAsync(Client.Connection, "jobs?search=" + Uri.EscapeDataString(phrase ?? "")));
        }
        catch (Exception e)
        {
            Logging.Logger?.Error("Job search failed: " + e.Message);
            return null;
        }
    }
}
