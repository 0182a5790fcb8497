using System.Diagnostics;
using System.Text.Json;

namespace Cyredor.Compute.Local.Proxy.Services;

using Cyredor.Compute.Local.Models;

public interface IProcessManager {
    /// <summary>
    /// Starts the process and waits for the function service to signal it has finished starting up
    /// If the program returns normally, the process has started up successfully and is working.
    /// </summary>
    /// <param name="localLibraryVersion">
    /// Information on what libraries to start the process for
    /// </param>
    public void StartProcess(LocalLibraryVersion localLibraryVersion);

    /// <summary>
    /// Checks if the func service is already running.
    /// </summary>
    /// <param name="libraryVersionId">
    /// Used to create the funcServiceId by appending it to the end of the serverId
    /// </param>
    /// <param name="serverId">
    /// Used to create the funcServiceId by starting the string with it
    /// </param>
    /// <returns>
    /// True if the func service is running, false otherwise.
    /// </returns>
    public bool CheckProcessRunning(int libraryVersionId, int serverId);

    /// <summary>
    /// Kills all processes
    /// </summary>
    public void KillAll();

    /// <summary>
    /// Kills one specified process
    /// </summary>
    /// <param name="libraryVersionId">
    /// Used to create the funcServiceId by appending it to the end of the serverId
    /// </param>
    /// <param name="serverId">
    /// Used to create the funcServiceId by starting the string with it
    /// </param>
    public void KillOne(int libraryVersionId, int serverId);
}

/// <summary>
/// Tracks started processes in memory only; the list is per instance while the start lock is
/// static, so separate instances share the lock but not the list.
/// </summary>
public class ProcessManager : IProcessManager {
    private readonly ILogger<ProcessManager> _logger;
    private static readonly object startProcessLock = new();

    public ProcessManager(ILogger<ProcessManager> logger) {
        _logger = logger;
    }

    /// <summary>
    /// Tracks all the function processes that are started
    /// </summary>
    private readonly List<FunctionProcess> processes = new();

    /// <summary>
    /// Holds the static lock for the whole start, including the wait of up to 30 seconds, so
    /// concurrent starts for any library run one after another.
    /// </summary>
    public void StartProcess(LocalLibraryVersion localLibraryVersion) {
        // Lock to allow for stress testing to work.
        lock (startProcessLock) {
            // Exit early if the func service is already running
            if (CheckProcessRunning(localLibraryVersion.LibraryVersionId, localLibraryVersion.ServerId))
                return;

            _logger.LogInformation("starting func service " +
                                   localLibraryVersion.LibraryVersion.LibraryVersionId.ToString());

            // Generate a unique semaphore name
            var semaName = "ACLTestSema" + Guid.NewGuid().ToString("N");

            // The socket path is fixed beside the executing assembly, so every started process is
            // given the same socket location.
            var npipesSocket = Path.Join(
                Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "sock.tmp");
            var serverFile = Path.Join(localLibraryVersion.InstallationDirectory, "function", "functionService.json");
            var serverTxt = Path.Join(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "server.txt");

            //Params to place in the config to pass into nodejs
            var cfg = new FunctionServiceJson {
                SemaName = semaName,
                SocketLoc = npipesSocket,
                ServerTxtLoc = serverTxt,
            };

            //Write the config file of full of params
            var cfgSerialized = JsonSerializer.Serialize(cfg);
            // Overwrites the config in the installation directory on every start; it must be
            // written before the process is created so the process reads the new semaphore name.
            File.WriteAllText(serverFile, cfgSerialized);

            //Start a semaphore for the process started so we can wait for it to be started
            using var sema = new Semaphore(0, 1, semaName);


            //Create the function process
            var funcService = AddProcess(
                localLibraryVersion.LibraryVersionId,
                localLibraryVersion.InvokeProcessRoute,
                semaName,
                npipesSocket,
                serverTxt,
                localLibraryVersion.ServerId
            );
            //wait 30s to see if the semaphore has been signaled
            var success = sema.WaitOne(30000);
            // On timeout the process is killed and untracked before throwing, so a later call to
            // CheckProcessRunning does not find a process that never signalled and skip the start.
            if (!success) {
                funcService.process.Kill();
                processes.Remove(funcService);
                throw new Exceptions.StartProcessTimeoutException();
            }
        }
    }

    /// <summary>
    /// Starts the process for the specified function service based on the provided parameters.
    /// </summary>
    /// <param name="libraryVersionId">
    /// Used to create the funcServiceId by appending it to the end of the serverId,
    /// tracks the process in the processes.
    /// </param>
    /// <param name="processRoute">
    /// An environment variable that is set to the process by this method based on this parameter.
    /// The section of the code that takes over after the function process is started uses this 
    /// variable to find out what kind of process is being started.
    /// </param>
    /// <param name="semaName">
    /// An environment variable that is set to the process by this method based on this parameter.
    /// The section of the code that takes over after the function process is started uses this 
    /// variable to find and use the semaphore that was created in the parent calling method.
    /// </param>
    /// <param name="socketLoc">
    /// The location of the socket function processes use to communicate with the local back-end.
    /// </param>
    /// <param name="serverTxtLoc">
    /// The location of the server text file, passed on to the process only if it exists.
    /// </param>
    /// <param name="serverId">
    /// Used to create the funcServiceId by starting the string with it,
    /// tracks the process in the processes.
    /// </param>
    /// <returns>
    /// A function process placed in processes and couldn't have been null under normal circumstances.
    /// </returns>
    private FunctionProcess AddProcess(int libraryVersionId, string processRoute, string semaName, string socketLoc,
        string serverTxtLoc, int serverId) {
        // The socket path is always listed, while the server text file is only listed if it exists
        // at start time.
        var pathsToSetDoWhenProcessEnds = new List<string> { socketLoc };
        if (File.Exists(serverTxtLoc))
            pathsToSetDoWhenProcessEnds.Add(serverTxtLoc);
        // The sandbox is disposed when this method returns; only its process id is kept, turned
        // into a Process object below.
        using var funcProcess = new FunctionSandbox(
            "func service",
            processRoute,
            semaName,
            pathsToSetDoWhenProcessEnds.ToArray(),
            new[] { Path.Join(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "sock.tmp") }
        );
        var pid = funcProcess.ProcessId;
        // GetProcessById throws ArgumentException if the process has already exited by now, and
        // that exception leaves this method before anything is tracked.
        var process = System.Diagnostics.Process.GetProcessById((int)pid);
        var funcServiceProcess = new FunctionProcess {
            process = process,
            funcServiceId = MakeFuncServiceId(libraryVersionId, serverId)
        };
        processes.Add(funcServiceProcess);
        return funcServiceProcess;
    }

    /// <summary>
    /// Only an exited process that can no longer be found by id is removed here; a process id
    /// reused by another program still counts as running.
    /// </summary>
    public bool CheckProcessRunning(int libraryVersionId, int serverId) {
        //check if the requested process is running and check its state
        //if not, then remove it from processes
        var processFound = processes.Find(p => p.funcServiceId == MakeFuncServiceId(libraryVersionId, serverId));
        if (processFound != null) {
            var processToVerify = processFound.process;
            try {
                System.Diagnostics.Process.GetProcessById(processToVerify.Id);
            }
            catch (ArgumentException) {
                processes.Remove(processFound);
                return false;
            }
        }
        else {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Makes a function service id by appending the library version id to the end of the server id
    /// </summary>
    private string MakeFuncServiceId(int libraryVersionId, int serverId) {
        // For example, serverId 3 and libraryVersionId 42 give "3-42". Both StartProcess and
        // KillOne look processes up by this key.
        return $"{serverId}-{libraryVersionId}";
    }

    /// <summary>
    /// Kills without removing, so the list keeps entries for processes that have exited until
    /// CheckProcessRunning drops them.
    /// </summary>
    public void KillAll() {
        foreach (var process in processes) {
            process.process.Kill();   
        }
    }

    /// <summary>
    /// When no match is found, Remove is called with null, finds nothing and leaves the list
    /// unchanged.
    /// </summary>
    public void KillOne(int libraryVersionId, int serverId) {
        var funcProcess = processes.Find(p => p.funcServiceId == MakeFuncServiceId(libraryVersionId, serverId));
        if (funcProcess != null) {
            funcProcess.process.Kill();
        }
        processes.Remove(funcProcess!);
    }
}

/// <summary>
/// This is to save the function service id and process together.
/// </summary>
public class FunctionProcess {
    public Process process { get; set; }
    public string funcServiceId { get; set; }
}
