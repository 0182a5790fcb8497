/*
 * Declares asynchronous operations that work over a Connection: a generic endpoint call, reads of
 * calcs, libraries, library versions and users, warmups by calc or library version, and
 * calculation runs returning a CalcRecord. IDrameZoServiceFactory.GetCallObject returns objects of
 * this type.
 */
using System.Collections.Generic;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Models;
using System.Threading.Tasks;

namespace Cyredor.Compute.Local.Proxy.Services.Wrappers
{
    public interface IDrameZoCall
    {
        Task<string> GenericAsync(Connection connection, string endpoint, string body = "", CallType callType = default, string serverAddress = null);
        Task<Calc> GetCalcAsync(Connection connection, int calcId, bool io = false);
        Task<List<Calc>> GetCalcsAsync(Connection connection, int libraryVersionId = 0, int limit = 0);
        Task<List<Calc>> GetCalcsByApiAsync(Connection connection, string api, int limit = 10);
        /// <summary>
        /// Its parameters match IPersistentIdCache.GetCalcsByPersistentCalcIdAsync, with defaults
        /// here of latest true and -1 for each version part.
        /// </summary>
        Task<List<Calc>> GetCalcsByPersistentCalcIdAsync(Connection connection, string persistentCalcId, bool latest = true, string fields = "", int major = -1, int minor = -1, int patch = -1, int limit = 0);
        Task<List<Calc>> GetCalcVersionsAsync(Connection connection, int calcId, int limit = 10, bool prerelease = false);
        Task<List<Library>> GetLibrariesAsync(Connection connection, bool latestOnly = true);
        Task<List<LibraryVersion>> GetLibrariesVersionsAsync(Connection connection, int libraryId, int limit = 1, bool library = false, bool calcs = false, bool io = false, Call.PublishingStatus status = Call.PublishingStatus.Published, bool prerelease = false);
        Task<Library> GetLibraryAsync(Connection connection, int libraryId);
        Task<LibraryVersion> GetLibraryVersionAsync(Connection connection, int libraryId, bool library = false, bool calcs = false, bool io = false);
        Task<User> GetUserAsync(Connection connection, string userEmail);
        Task<List<User>> GetUsersAsync(Connection connection);
        Task WarmupByCalcId(Connection connection, int calcId);
        Task WarmupByLibraryVersion(Connection connection, int libraryVersionId);

        /// <summary>
        /// This overload and the next differ only in the fourth parameter, a dictionary of inputs
        /// or a string body, so a bare null there matches both and is ambiguous to the compiler.
        /// </summary>
        Task<CalcRecord> ExecuteCalculationAsync(
            Connection connection,
            int calcID = -1,
            bool batch = false,
            Dictionary<string, dynamic>? inputs = null,
            Call.ResultType resultType = Call.ResultType.Mini,
            string persistentCalcId = "",
            int major = -1,
            int minor = -1,
            int patch = -1);
        Task<CalcRecord> ExecuteCalculationAsync(
            Connection connection,
            int calcID = -1,
            bool batch = false,
            string body = null,
            Call.ResultType resultType = Call.ResultType.Mini,
            string persistentCalcId = "",
            int major = -1,
            int minor = -1,
            int patch = -1);

        /// <summary>
        /// This overload takes the Calc itself instead of an id or persistent calc id, and batch
        /// has no default.
        /// </summary>
        Task<CalcRecord> ExecuteCalculationAsync(
            Connection connection,
            Calc calc,
            bool batch,
            Dictionary<string, dynamic>? inputs = null,
            Call.ResultType resultType = Call.ResultType.Mini);
    }
}
