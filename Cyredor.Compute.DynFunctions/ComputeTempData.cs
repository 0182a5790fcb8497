using Autodesk.DesignScript.Runtime;
using System.Collections.Generic;

namespace Cyredor.Compute.DynFunctions
{
    /// <summary>
    /// ComputeTempData is a data holder to hold the compute output for FEA files after calculation.
    /// </summary>
    [IsVisibleInDynamoLibrary(false)]
    public static class ComputeTempData
    {
        /// <summary>
        /// Shared by every caller for the life of the process; a later result stored under an
        /// existing ID replaces the earlier one, and entries are never removed.
        /// </summary>
        private static Dictionary<string, object> _results = new Dictionary<string, object>();

        /// <summary>
        /// Get computed objects.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static object GetObjects(string guid)
        {
            // A missing ID yields null rather than an exception, so callers must handle a null
            // result.
            if (_results.ContainsKey(guid))
                return _results[guid];
            else
                return null;
        }

        /// <summary>
        /// Add computed objects.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="result"></param>
        public static void AddObjects(string guid, object result)
        {
            // The indexer adds or overwrites, so storing twice under the same ID keeps only the
            // last result.
            _results[guid] = result;
        }
    }
}
