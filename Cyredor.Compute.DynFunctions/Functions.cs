using Autodesk.DesignScript.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace Cyredor.Compute.DynFunctions
{
    /// <summary>
    /// Functions that support the RES nodes in other packages.
    /// </summary>
    [IsVisibleInDynamoLibrary(false)]
    public static class Functions
    {
        /// <summary>
        /// Gets the compute output for a particular result.
        /// The output can then be interrogated after the compute has completed to pull values
        /// for a particular result component (e.g. reaction forces in X)
        /// Currently supports only single dimensional outputs i.e. 1D arrays.
        /// Index denotes the index of the Dictionary - Dictionaries limited to Strings, as per
        /// backend data structure that holds a table of values.
        /// </summary>
        /// <param name="guid">RES object unique ID.</param>
        /// <param name="index">Item in dictionary.</param>
        /// <returns>Results.</returns>
        public static object ComputeOutput(string guid, int index)
        {
            object results = ComputeTempData.GetObjects(guid);

            // An index of -1 returns the whole stored result unchanged, whatever its type.
            if (index == -1)
                return results;
            else
            {
                // For any other index the stored result must be a Dictionary<string, object>; if
                // the cast fails or the ID is unknown, the next line throws on null.
                var dictionary = results as Dictionary<string, object>;
                // Position follows the dictionary's enumeration order, so index 2 is the third
                // entry enumerated; an index past the last entry throws.
                return dictionary.ElementAt(index).Value;
            }
        }

        /// <summary>
        /// V2.1+ 
        /// Gets the compute output for a particular result.
        /// The output can then be interrogated after the compute has completed to pull values
        /// for a particular result component (e.g. reaction forces in X)
        /// Currently supports only single dimensional outputs i.e. 1D arrays.
        /// Index denotes the key of the DesignScript.Builtin.Dictionary - Dict implements a dictionary, as per backend data structure.
        /// The dictionaries key is already created by keyBy Name in the backend.
        /// </summary>
        /// <param name="guid">RES object unique ID.</param>
        /// <param name="key">Key vale string.</param>
        /// <returns>Results.</returns>
        public static object ComputeOutputExpando(string guid, string key)
        {
            // The stored result must be a DesignScript Dictionary; any other type, or an unknown
            // ID, leaves this null and the next call throws.
            var results = ComputeTempData.GetObjects(guid) as DesignScript.Builtin.Dictionary;
            return results.ValueAtKey(key);
        }
    }
}
