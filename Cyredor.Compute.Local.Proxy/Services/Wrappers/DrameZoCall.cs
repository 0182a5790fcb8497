/*
 * Exposes the static Connect.Call API through an instance that implements IDrameZoCall, which
 * DrameZoServiceFactory.GetCallObject creates fresh on each request. The class holds no state.
 * Each method awaits the matching static call with the same arguments in the same order and
 * returns its result unchanged, so any exception or null comes straight from Connect.Call.
 * Optional parameter defaults are taken from the type a caller compiles against, so calls made
 * through IDrameZoCall use the interface's defaults, not the ones written here.
 */
using Cyredor.Compute.Models;
#pragma warning disable 1591

namespace Cyredor.Compute.Local.Proxy.Services.Wrappers;

/// <summary>
///     A class for testing and making the Call class in connect have dependency injection
/// </summary>
public class DrameZoCall : IDrameZoCall
{
    /// <summary>
    /// Each method passes its arguments straight to the static Connect.Call so callers can depend
    /// on IDrameZoCall and swap it out in tests.
    /// </summary>
    public async Task<string> GenericAsync(Connect.Connection connection, string endpoint, string body = "", Connect.CallType callType = Connect.CallType.GET, string serverAddress = null)
    {
        // With only connection and endpoint given, this forwards an empty body, a GET call type
        // and a null server address.
        var response = await Connect.Call.GenericAsync(connection, endpoint, body, callType, serverAddress);
        return response;
    }

    /// <summary>
    /// This overload takes a whole Calc object; the two below pick the calc by ID or persistent ID
    /// and differ only in whether inputs arrive as a dictionary or a raw string body.
    /// </summary>
    public async Task<CalcRecord> ExecuteCalculationAsync(Connect.Connection connection, Calc calc, bool batch, Dictionary<string, object> inputs = null, Connect.Call.ResultType resultType = Connect.Call.ResultType.Mini)
    {
        var response = await Connect.Call.ExecuteCalculationAsync(connection, calc, batch, inputs, resultType);
        return response;
    }

    /// <summary>
    /// A caller must pass a typed inputs dictionary or string body to choose between this overload
    /// and the next one, because a call with only the leading arguments, or with a bare null,
    /// matches both equally and will not compile.
    /// </summary>
    public async Task<CalcRecord> ExecuteCalculationAsync(Connect.Connection connection, int calcID = -1, bool batch = false, Dictionary<string, object> inputs = null, Connect.Call.ResultType resultType = Connect.Call.ResultType.Mini, string persistentCalcId = "", int major = -1, int minor = -1, int patch = -1)
    {
        var response = await Connect.Call.ExecuteCalculationAsync(connection, calcID, batch, inputs, resultType, persistentCalcId, major, minor, patch);
        return response;
    }
    
    /// <summary>
    /// The -1 and empty-string defaults are forwarded as given; for example, calcID 12 with batch
    /// true sends 12, true, body, Mini, "", -1, -1, -1.
    /// </summary>
    public async Task<CalcRecord> ExecuteCalculationAsync(Connect.Connection connection, int calcID = -1, bool batch = false, string body = null, Connect.Call.ResultType resultType = Connect.Call.ResultType.Mini, string persistentCalcId = "", int major = -1, int minor = -1, int patch = -1)
    {
        var response = await Connect.Call.ExecuteCalculationAsync(connection, calcID, batch, body, resultType, persistentCalcId, major, minor, patch);
        return response;
    }

    public async Task<User> GetUserAsync(Connect.Connection connection, string userEmail)
    {
        var response = await Connect.Call.GetUserAsync(connection, userEmail);
        return response;
    }

    public async Task<List<User>> GetUsersAsync(Connect.Connection connection)
    {
        var response = await Connect.Call.GetUsersAsync(connection);
        return response;
    }

    /// <summary>
    /// The libraryId argument is forwarded as the first ID to GetLibraryVersionAsync, and all three
    /// include flags default to false.
    /// </summary>
    public async Task<LibraryVersion> GetLibraryVersionAsync(Connect.Connection connection, int libraryId, bool library = false, bool calcs = false, bool io = false)
    {
        var response = await Connect.Call.GetLibraryVersionAsync(connection, libraryId, library, calcs, io);
        return response;
    }

    /// <summary>
    /// By default this asks for one version, Published status and no prereleases.
    /// </summary>
    public async Task<List<LibraryVersion>> GetLibrariesVersionsAsync(Connect.Connection connection, int libraryId,
        int limit = 1, bool library = false, bool calcs = false, bool io = false, Connect.Call.PublishingStatus status = Connect.Call.PublishingStatus.Published, bool prerelease = false)
    {
        var response = await Connect.Call.GetLibrariesVersionsAsync(connection, libraryId, limit, library, calcs, io, status, prerelease);
        return response;
    }

    public async Task<Library> GetLibraryAsync(Connect.Connection connection, int libraryId)
    {
        var response = await Connect.Call.GetLibraryAsync(connection, libraryId);
        return response;
    }

    /// <summary>
    /// latestOnly defaults to true here.
    /// </summary>
    public async Task<List<Library>> GetLibrariesAsync(Connect.Connection connection, bool latestOnly = true)
    {
        var response = await Connect.Call.GetLibrariesAsync(connection, latestOnly);
        return response;
    }

    public async Task<Calc> GetCalcAsync(Connect.Connection connection, int calcId, bool io = false)
    {
        var response = await Connect.Call.GetCalcAsync(connection, calcId, io);
        return response;
    }

    /// <summary>
    /// Zero values for libraryVersionId and limit are passed through; their meaning is left to
    /// Connect.Call.
    /// </summary>
    public async Task<List<Calc>> GetCalcsAsync(Connect.Connection connection, int libraryVersionId = 0, int limit = 0)
    {
        var response = await Connect.Call.GetCalcsAsync(connection, libraryVersionId, limit);
        return response;
    }

    public async Task<List<Calc>> GetCalcsByApiAsync(Connect.Connection connection, string api, int limit = 10)
    {
        var response = await Connect.Call.GetCalcsByApiAsync(connection, api, limit);
        return response;
    }

    /// <summary>
    /// Empty fields and -1 for major, minor and patch are forwarded as given, with latest
    /// defaulting to true.
    /// </summary>
    public async Task<List<Calc>> GetCalcsByPersistentCalcIdAsync(Connect.Connection connection,
        string persistentCalcId, bool latest = true,
        string fields = "", int major = -1, int minor = -1, int patch = -1, int limit = 0)
    {
        var response = await Connect.Call.GetCalcsByPersistentCalcIdAsync(connection, persistentCalcId, latest, fields, major, minor, patch, limit);
        return response;
    }

    /// <summary>
    /// By default this asks for up to 10 versions, without prereleases.
    /// </summary>
    public async Task<List<Calc>> GetCalcVersionsAsync(Connect.Connection connection, int calcId, int limit = 10, bool prerelease = false)
    {
        var response = await Connect.Call.GetCalcVersionsAsync(connection, calcId, limit, prerelease);
        return response;
    }

    /// <summary>
    /// No value is returned; the task completes when the static warmup finishes, and any exception
    /// it raises surfaces at the await.
    /// </summary>
    public async Task WarmupByLibraryVersion(Connect.Connection connection, int libraryVersionId)
    {
        await Connect.Call.WarmupByLibraryVersion(connection, libraryVersionId);
    }

    /// <summary>
    /// Same pattern as the library version warmup, but keyed by calc ID.
    /// </summary>
    public async Task WarmupByCalcId(Connect.Connection connection, int calcId)
    {
        await Connect.Call.WarmupByCalcId(connection, calcId);
    }   
}
