using System.Runtime.Caching;
using Cyredor.Compute.Excel.XMLSettings;
using ExcelDna.Integration;
using static Cyredor.Compute.DesktopUtils.Logging;
using Cyredor.Compute.Connect;

namespace Cyredor.Compute.Excel
{
    /// <summary>
    /// Shared per-call setup for the spreadsheet functions, plus one throttled call controller and
    /// one in-memory result cache used by every call.
    /// </summary>
    public static class Common
    {

        #region Call Repeater


        public static CallController CallController = null;
        
        public static void BeforeEachCall(string currentFolder, bool synchronous)
        {
            //if there was a currentfolder then we need to set the job number, which is xml config driven.
            //xml config could change so we need to visit it again
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                Job.CheckJobNumberValidity(currentFolder);
            });

            //xml config could change so we need to visit it again
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                FastMode.Initialize();
            });

            if (!synchronous)
            {
                var callConfig = new CallConfiguration {
                    LaunchDelayMs = 10,
                    MaxLaunchDelayMs = 20,
                    ResetLaunchDelayMs = 30
                };

                // The controller is built once; Dispose nulls it but leaves _initialised set, so
                // later non-synchronous calls will not recreate it.
                if (!_initialised)
                {
                    Logger.Information("Initialising connection");
                    CallController = new CallController(callConfig, Client.Connection);
                    Cyredor.Compute.Connect.Logging.LevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
                    _initialised = true;
                }
            }


            // Runs on every call, so it picks up whatever job number is current at this moment.
            Client.Connection.ClientName = "excel";
            Client.Connection.JobNumber = Job.CurrentJobNumber;
        }

                
        public static void Dispose()
        {
            CallController?.Dispose();
            CallController = null;
        }

        private static bool _initialised = false;

       
        #endregion

        #region Call Caching


        public static MemoryCache MemCache = new MemoryCache("call-cache");
        public static CacheItemPolicy CachePolicy = new CacheItemPolicy();
        public static object CacheLock;

        #endregion

  }
}
