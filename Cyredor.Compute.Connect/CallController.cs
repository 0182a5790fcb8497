/*
 * Batches calculation requests so that many callers share one server call. Each request is keyed
 * by its input's consistent string in a memory cache, so identical requests await one shared task.
 * Otherwise the request is queued per (calc id, result type). A one-shot launch timer is restarted
 * on every request and drains all queues after a quiet period, and a queue that reaches its batch
 * size is drained at once. Each batch runs on a thread-pool task and merges its inputs per name,
 * and element i of the returned JSON array completes passenger i. EvaluateFrequency stretches the
 * delay while requests arrive slowly, and a reset timer restores the base delay after a long quiet
 * period.
 */
using Cyredor.Compute.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;

namespace Cyredor.Compute.Connect
{
    public class CallController : IDisposable
    {
        /// <summary>
        /// One queue per (calc id, result type). Keys are never removed, so a drained queue stays
        /// as an empty entry and launches nothing.
        /// </summary>
        public ConcurrentDictionary<(int calcId, Call.ResultType resultType), ConcurrentQueue<TaskCallResult>> Queues = new ConcurrentDictionary<(int calcId, Call.ResultType resultType), ConcurrentQueue<TaskCallResult>>();


        /// <summary>
        /// One-shot timer restarted by each request with the current CheckFrequency, so a launch
        /// happens only after that many milliseconds without a new request.
        /// </summary>
        private System.Timers.Timer? LaunchTimer;
        private System.Timers.Timer? ResetTimer;
        /// <summary>
        /// Maps a consistent input string to the pending or finished Task of the first matching
        /// request; the policy sets no expiry.
        /// </summary>
        private MemoryCache _cache;
        private CacheItemPolicy _cachePolicy;
        private string _cacheName = "CallResult";
        /// <summary>
        /// Serialises enqueueing against draining, so no item is added to a queue while
        /// ProcessQueues is emptying it.
        /// </summary>
        private object _queueLock = new object();
        public CallConfiguration CallConfiguration;
        /// <summary>
        /// Current launch delay in milliseconds; it starts at LaunchDelayMs and is changed by
        /// EvaluateFrequency and ResetFrequency.
        /// </summary>
        public int CheckFrequency;
        /// <summary>
        /// MinValue marks that no request has been seen yet.
        /// </summary>
        private DateTime PreviousRequest = DateTime.MinValue;
        public Connection Connection { get; set; }

        /// <summary>
        /// Both timers start at once; if the first launch tick comes before any request, every
        /// queue is empty and nothing launches.
        /// </summary>
        public CallController(CallConfiguration cc, Connection connection)
        {
            Logging.Initialise();
            Log.Verbose("Call controller initialised");
            CallConfiguration = cc;
            this.Connection = connection;
            CheckFrequency = cc.LaunchDelayMs;
            _cache = new MemoryCache(_cacheName);
            _cachePolicy = new CacheItemPolicy();
            LaunchTimer = new System.Timers.Timer(CheckFrequency);
            LaunchTimer.Elapsed += new System.Timers.ElapsedEventHandler(ProcessQueues);
            LaunchTimer.AutoReset = false;
            LaunchTimer.Enabled = true;
                ResetTimer = new System.Timers.Timer(CallConfiguration.ResetLaunchDelayMs);
                ResetTimer.Elapsed += new System.Timers.ElapsedEventHandler(ResetFrequency);
                ResetTimer.AutoReset = false;
                ResetTimer.Enabled = true;
        }

        public void Dispose()
        {
            if (LaunchTimer != null)
            {
                LaunchTimer.Dispose();
            }
            if (ResetTimer != null)
            {
                ResetTimer.Dispose();
            }
            _cache.Dispose();
        }

        /// <summary>
        /// Returns the cached task's result for a repeated input unless that task faulted, in which
        /// case the entry is dropped and the input is queued again.
        /// </summary>
        public async Task<CallResult> ExecuteCalculation(CallInput ci)
        {
            DateTime startTime = DateTime.Now;
            Stopwatch watch = Stopwatch.StartNew();
            Log.Verbose($"Calc '{ci.CallInputId}' requested, inputs: " + JsonConvert.SerializeObject(ci.Inputs).ToString());

            // Check the cache
            var key = ci.GetConsistentString();

            if (_cache.Contains(key))
            {
                var cachedTask = (Task<CallResult>)_cache.Get(key);
                if (cachedTask.IsFaulted)
                {
                    // Remove invalid cached task
                    _cache.Remove(key);
                }
                else
                {
                    return await cachedTask;
                }
            }

            var task = new TaskCallResult(ci);
            // Cached before queuing so that a later identical request awaits this same completion
            // source instead of queuing a second passenger.
            AddToCache(task);

            var queue = Queues.GetOrAdd((ci.CalcId, ci.ResultType), new ConcurrentQueue<TaskCallResult>());
            lock (_queueLock)
            {
                queue.Enqueue(task);
                // The frequency is evaluated before the interval is reset so that the new delay
                // applies to this restart.
                EvaluateFrequency();
                LaunchTimer.Stop();
                LaunchTimer.Interval = CheckFrequency;
                LaunchTimer.Start();
                ResetTimer.Stop();
                ResetTimer.Start();
                // A full queue is sent at once rather than after the quiet period.
                if (queue.Count >= CallConfiguration.ResultTypeToBatchSize[ci.ResultType])
                {
                    // Monitor locks are re-entrant, so ProcessQueues can take _queueLock on this
                    // same thread; it drains every queue, not only this one.
                    ProcessQueues(this, null!);
                }
            }
            // Completed by Launch with the result, or with the batch's exception.
            var result = await task.Tsc.Task;
            Log.Verbose($"Calc '{ci.CallInputId}' returned, result: " + result.Result);
            watch.Stop();
            DateTime finishTime = DateTime.Now;
            PostHog.SendCallControllerData(watch.ElapsedMilliseconds, this.Connection, startTime, finishTime);
            return result;

        }

        /// <summary>
        /// Worked example with defaults (base 20, reset 600, max 500): a gap of 100 ms sets the
        /// delay to 110. A gap of 480 gives 528, which is capped at 500. A gap of 700 resets it to
        /// 20. A gap no longer than the current delay changes nothing. The first request only
        /// records its time.
        /// </summary>
        private void EvaluateFrequency()
        {
            var now = DateTime.Now;
            if (PreviousRequest == DateTime.MinValue)
            {
                PreviousRequest = now;
                return;
            }
            var lastRequestWas = PreviousRequest;
            PreviousRequest = now;
            // Clamped so the cast cannot overflow after a very long gap.
            var timeElapsed = (int)Math.Min((now - lastRequestWas).TotalMilliseconds, int.MaxValue);
            if (timeElapsed > CheckFrequency)
            {
                if (! (timeElapsed > CallConfiguration.ResetLaunchDelayMs))
                {
                    // Set CheckFrequency higher if the time since the last request was higher than the current frequency
                    CheckFrequency = (int)Math.Min(timeElapsed * 1.1, CallConfiguration.MaxLaunchDelayMs);
                    
                }
                else
                {
                    // We've gone too long since the last request, reset to the base value
                    CheckFrequency = CallConfiguration.LaunchDelayMs;
                }
            }
        }

        /// <summary>
        /// Example with batch size 25 and 60 queued: AddPassenger launches two Full batches of 25.
        /// The last 10 are then launched as Scraps; a queue that never fills launches as Timeout.
        /// </summary>
        private void ProcessQueues(Object source, System.Timers.ElapsedEventArgs e)
        {
            lock (_queueLock)
            {

                foreach (var key in Queues.Keys)
                {
                    (int calcId, Call.ResultType resultType) = key;

                    var queue = Queues[key];
                    var passengers = new List<TaskCallResult>();
                    var reason = LaunchReason.Timeout;
                    
                    while (!queue.IsEmpty)

                    {
                        if (queue.TryDequeue(out var nextPassenger))
                        {
                            if (AddPassenger(calcId, resultType, passengers, nextPassenger))
                            {
                                reason = LaunchReason.Scraps;
                            }
                        }
                    }
                    LaunchOnNewThread(calcId, resultType, passengers, reason);
                }
            }
        }

        private void ResetFrequency(Object source, System.Timers.ElapsedEventArgs e)
        {
            CheckFrequency = CallConfiguration.LaunchDelayMs;
        }

        /// <summary>
        /// Returns true once the list reaches the batch size and has been launched. A copy is
        /// launched because the caller's list is cleared and reused while the launch runs on
        /// another task.
        /// </summary>
        private bool AddPassenger(int calcId, Call.ResultType resultType, List<TaskCallResult> passengers, TaskCallResult nextPassenger)
        {
            int batchSizeForResultType = this.CallConfiguration.ResultTypeToBatchSize[resultType];

            passengers.Add(nextPassenger);
            if (passengers.Count >= batchSizeForResultType)
            {
                var newThreadPassengers = new List<TaskCallResult>();
                newThreadPassengers.AddRange(passengers.ToList());
                passengers.Clear();
                LaunchOnNewThread(calcId, resultType, newThreadPassengers, LaunchReason.Full);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty lists are ignored. Task.Run keeps the server call off the timer thread and off a
        /// caller that holds _queueLock.
        /// </summary>
        private void LaunchOnNewThread(int calcId, Call.ResultType resultType, List<TaskCallResult> passengers, LaunchReason reason)
        {
            if (passengers == null || passengers.Count == 0)
            {
                return;
            }
            Task.Run(() => { Launch(calcId, resultType, passengers, reason); });
        }

        private void LogLaunch(LaunchStats reason)
        {
            Log.Verbose("Batch launched, reason: {@reason}", reason);
        }

        /// <summary>
        /// Merges inputs per name in passenger order; for example, A {x:1,y:2} and B {x:3,y:4}
        /// become {x:[1,3], y:[2,4]}. Every passenger shares one calc, so the first passenger's
        /// CalcData serves for all.
        /// </summary>
        private async void Launch(int calcId, Call.ResultType resultType, List<TaskCallResult> passengers, LaunchReason reason)
        {
            var stats = new LaunchStats(passengers.Count, DateTime.Now, reason, this.CheckFrequency);
            LogLaunch(stats);
            try
            {
                var inputsDictionary = new Dictionary<string, List<object>>();
                foreach (var passenger in passengers)
                {
                    var inputs = passenger.Input.Inputs.Keys;
                    foreach (var input in inputs)
                    {
                        if (!inputsDictionary.ContainsKey(input))
                        {
                            inputsDictionary[input] = new List<object>();
                        }
                        inputsDictionary[input].Add(passenger.Input.Inputs[input]);
                    }
                }

                var newBatchInput = new Dictionary<string, object>();

                foreach (var inputKey in inputsDictionary.Keys)
                {
                    newBatchInput[inputKey] = inputsDictionary[inputKey];
                }

                var singleInputInfo = passengers.First();

                var calcData = singleInputInfo.Input.CalcData;

                // With the default ParallelSwitch of 10, batches of ten or more request parallel
                // execution.
                bool executeInParallel = passengers.Count >= this.CallConfiguration.ParallelSwitch;
                var callResult = await Call.ExecuteCalculationAsync(this.Connection, calcData ,true, newBatchInput, resultType, false, parallel: executeInParallel);
                var jsonResults = JArray.Parse(callResult.Output);

                for (int i = 0; i < jsonResults.Count; i++)
                {

                    var resultJson = jsonResults[i].ToString();

                    // AutoDeserialiseResult chooses between the parsed object and the raw JSON
                    // text.
                    object parsedResults = passengers[i].Input.AutoDeserialiseResult ? Json.ParseResultJson(resultJson) : resultJson;

                    passengers[i].Result = parsedResults;
                    passengers[i].Tsc.SetResult(passengers[i]);
                }

            }
            catch (Exception ex)
            {
                // Any failure faults every passenger in the batch; the next identical request then
                // finds the faulted cached task and requeues.
                foreach (var passenger in passengers)
                {
                    passenger.Tsc.TrySetException(ex);
                }
                return;
            }
        }

        private void AddToCache(TaskCallResult taskCi)
        {
            var item = new CacheItem(taskCi.Input.GetConsistentString(), taskCi.Tsc.Task);
            _cache.Add(item, _cachePolicy);
        }
    }
    /// <summary>
    /// Snapshot of one launch for the log; FrequencyAtLaunch is CheckFrequency when the batch
    /// started.
    /// </summary>
    public class LaunchStats
    {
        public int Passengers { get; set; }
        public DateTime TimeOfLaunch { get; set; }
        public LaunchReason Reason { get; set; }
        public int FrequencyAtLaunch { get; set; }

        public LaunchStats(int passengers, DateTime timeOfLaunch, LaunchReason reason, int frequencyAtLaunch)
        {
            Passengers = passengers;
            TimeOfLaunch = timeOfLaunch;
            Reason = reason;
            FrequencyAtLaunch = frequencyAtLaunch;
        }
    }
}
