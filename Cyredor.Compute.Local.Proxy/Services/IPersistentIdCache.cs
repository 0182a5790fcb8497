/*
 * Looks up calcs by persistent calc id over a connection, taking version numbers, a field list, a
 * latest flag and a limit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyredor.Compute.Models;
using Cyredor.Compute.Connect;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IPersistentIdCache
    {
        public Task<List<Calc>> GetCalcsByPersistentCalcIdAsync(
            Connection connection,
            string persistentCalcId,
            bool latest,
            string fields,
            int major,
            int minor,
            int patch,
            int limit);
    }
}
