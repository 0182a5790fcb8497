using Cyredor.Compute.Models;
using Newtonsoft.Json;

namespace Cyredor.Compute.Connect
{

    /// <summary>
    /// A call result that carries the completion source its caller awaits. Launch sets its result
    /// or exception.
    /// </summary>
    public class TaskCallResult : CallResult
    {
        public TaskCompletionSource<CallResult> Tsc;
        public TaskCallResult(CallInput ci)
            : base(ci)
        {
            Tsc = new TaskCompletionSource<CallResult>();
        }
    }
    public class CallResult
    {
        public CallInput Input { get; set; }
        public object? Result { get; set; }

        public CallResult(CallInput input)
        {
            Input = input;
        }
    }
    /// <summary>
    /// One calculation request. Equality and the cache key are built from the calc id, the result
    /// type and the inputs.
    /// </summary>
    public class CallInput : IEquatable<CallInput>
    {
        public static Random _rdm = new Random();
        private bool hashCalculated = false;
        /// <summary>
        /// Identifier used only in log lines. It is random in 1000..9998, so it can repeat.
        /// </summary>
        public int CallInputId = _rdm.Next(1000, 9999);
        // Ideally this is not 0, so that we're not relying on the default value of an int (0).
        private int _hashcode = Int32.MaxValue;
        // Used as a key for caching
        private string _hashString = string.Empty;

        public int CalcId { get; set; }
        public Call.ResultType ResultType { get; set; }
        public IReadOnlyDictionary<string, object> Inputs { get; set; }
        public Calc CalcData { get; set; }
        public bool AutoDeserialiseResult { get; set; } = true;


        /// <summary>
        /// Throws if any non-optional input of the calc is missing from inputs. Keys that the calc
        /// does not declare are dropped.
        /// </summary>
        public CallInput(Calc calc, Dictionary<string, object?> inputs, Call.ResultType resultType = Call.ResultType.Mini)
        {
            CalcId = calc.CalcId;
            CalcData = calc;
            this.Inputs = MakeInputs(calc, inputs);
            ResultType = resultType;
        }

        private IReadOnlyDictionary<string, object> MakeInputs(Calc calc, Dictionary<string, object?> inputs)
        {
            var outputInput = new Dictionary<string, object>();
            // The output follows calc.Inputs order, not the caller's dictionary order. That keeps
            // the JSON used for the cache key the same for equal inputs.
            foreach (var input in calc.Inputs) // Loops through every input in the calc, checks if it's optional, then checks if the input is present in the Dictionary. 
            {
                if (inputs.TryGetValue(input.Name, out var value))
                {
                    outputInput.Add(input.Name, value);
                    continue;
                }
                if (input.IsOptional)
                {
                    outputInput.Add(input.Name, null!);
                    continue;
                }
                throw new Exception("Non-optional input '" + input.Name + "' is missing");
            }
            return outputInput;
        }
        /// <summary>
        /// Computed once and memoised. Changing Inputs, CalcId or ResultType afterwards does not
        /// update the hash or the cache key.
        /// </summary>
        private void CalculateHashes()
        {
            var calcHash = this.CalcId.GetHashCode(); // ints are safe on each platform - the constant will always be the same.
            var resultHash = ((int)ResultType).GetHashCode();

            // computing a hash doesn't take hugely long, but it does sometimes take 50-100ms
            var inputsJson = JsonConvert.SerializeObject(Inputs); //order dependent but this is also true for actual non-cached inputs
            // string.GetHashCode is randomised per process in .NET, so this hash is valid only
            // within one process. The cache key string embeds the full JSON instead.
            var inputsHash = inputsJson.GetHashCode();
            // Combine the above hashes
            unchecked
            {
                var hash = 1430287;
                hash = hash * 7302013 ^ calcHash;
                hash = hash * 7302013 ^ resultHash;
                hash = hash * 7302013 ^ inputsHash;
                _hashcode = hash;
                _hashString = $"{calcHash}_{resultHash}_{inputsJson}";
            }
            hashCalculated = true;
        }
        public override int GetHashCode()
        {
            if (!hashCalculated) { this.CalculateHashes(); }
            return (_hashcode);
        }

        public string GetConsistentString()
        {
            if (!hashCalculated) { this.CalculateHashes(); }
            return (_hashString);
        }

        public override bool Equals(object that)
        {
            if (that == null)
            {
                return false;
            }

            if (ReferenceEquals(this, that))
            {
                return true;
            }

            if (that.GetType() != this.GetType())
            {
                return false;
            }
            return Equals(that as CallInput);
        }

        public bool Equals(CallInput? that)
        {
            if (that is null)
            {
                return false;
            }
            if (that.CalcId != this.CalcId)
            {
                return false;
            }
            if (that.ResultType != this.ResultType)
            {
                return false;
            }
            return DictEqual(that.Inputs, this.Inputs);
        }

        /// <summary>
        /// Returns true when both dictionaries hold the same keys with values equal by
        /// object.Equals. Key order is not compared.
        /// </summary>
        private static bool DictEqual(IReadOnlyDictionary<string, object?> a, IReadOnlyDictionary<string, object?> b)
        {
            // Quick null checks and reference equality check.
            if (a == null)
            {
                return b == null;
            }
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a.Count != b.Count)
            {
                return false;
            }
            // Ensure lists contain the same unordered values.
            foreach (var value in a.Keys)
            {
                if (!b.ContainsKey(value))
                {
                    return false;
                }
            }

            // Then compare values in same order.
            foreach (var key in a.Keys)
            {
                if (!object.Equals(a[key], b[key])) { return false; }
            }
            return true;
        }

    }

    public class CallConfiguration
    {
        /// <summary>
        /// Base wait before a batch is launched, and the value the adaptive delay resets to.
        /// </summary>
        public int LaunchDelayMs { get; set; } = 20; // The time that the callController waits for before launching a batch.

        public int MaxLaunchDelayMs { get; set; } = 500; // The absolute longest the callController waits for, even if it is constantly being called.
        public int ResetLaunchDelayMs { get; set; } = 600; // The call controller resets the LaunchDelay to its base value if it waits for this time without a call.
        public bool AdaptiveLaunchDelay { get; set; } = true;
        // The batching behaviour adapts to the speed at which requests are coming in. If they are launching slowly, it will wait longer before calculating.
        public int ParallelSwitch { get; set; } = 10;

        /// <summary>
        /// Maximum requests per batch for each result type. Every result type that is used needs an
        /// entry, or AddPassenger throws.
        /// </summary>
        public Dictionary<Call.ResultType, int> ResultTypeToBatchSize = new Dictionary<Call.ResultType, int>
        {
            {Call.ResultType.Mini, 500},
            {Call.ResultType.Simple, 25},
            {Call.ResultType.Full, 10}
        };
    }

}
