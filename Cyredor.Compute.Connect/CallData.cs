/*
 * Holds one calc call for Call's list-based ExecuteCalculationAsync, which groups calls by CalcId
 * and ResultType, treats equal InputsHash plus equal inputs as duplicates, then fills ResultJson
 * and Result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Cyredor.Compute.Connect
{
    /// <summary>
    /// Provides a container for all inputs required to call a Calc.
    /// </summary>
    public class CallData
    {
        public Guid Id { get; set; }
        public int CalcId { get; set; }
        public Call.ResultType ResultType { get; set; }
        public string ResultJson { get; set; }
        public object Result { get; set; }

        public IReadOnlyDictionary<string, object> Inputs { get; set; }
        /// <summary>
        /// Computed only in the constructor; assigning Inputs later leaves it unchanged.
        /// </summary>
        public int InputsHash { get; set; }

        public CallData(int calcId, Dictionary<string, object> inputs, Call.ResultType resultType = Call.ResultType.Mini)
        {
            Id = Guid.NewGuid();
            CalcId = calcId;
            Inputs = inputs;
            ResultType = resultType;
            InputsHash = DictionaryHash();
        }

        private int DictionaryHash()
        {
            // Matching hashes only shortlist duplicates; the dictionaries are still compared entry
            // by entry.
            return JsonConvert.SerializeObject(Inputs).GetHashCode();
        }
    }
}
