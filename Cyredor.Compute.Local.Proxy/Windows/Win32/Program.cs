/*
 * Hosts a local proxy on ASP.NET Core: it registers the proxy services, a SQLite database and
 * Serilog, then listens on a Unix socket beside the executable and on a loopback TCP port that the
 * OS picks. Once the server is listening, a startup callback writes both addresses to a file under
 * local app data. It then migrates the database, pulls calc input metadata from remote servers
 * once after one specific migration step, prunes local disk storage, and releases a named
 * semaphore. On shutdown it kills every process the process manager holds. The file also declares
 * Win32 P/Invoke bindings and a pointer wrapper type.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Services;
using Cyredor.Compute.Local.Proxy.Services.Factories;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Serilog;

// RunProxy returns only after the host shuts down, because app.Run blocks; the return that follows
// then ends the program.
RunProxy(args);
return;

// All services and Kestrel options must be set up before builder.Build(), and the lifetime
// callbacks must be registered before app.Run().
static void RunProxy(string[] args)
{
    var builder = WebApplication.CreateBuilder(args);
    builder.Services.AddMemoryCache(); // Volatile cache
    // The data source is a relative file name, so the database file's location follows the process
    // working directory, not the executable folder.
    builder.Services.AddDbContext<ComputeLocalContext>(
        options => { options.UseSqlite("Data Source=ac-local.db;"); }
    );

    builder.Services.AddControllers().AddNewtonsoftJson();
    // Scoped registrations get one instance per request or per scope created by hand; the
    // singletons below share one instance for the whole app, so the ProcessManager that KillAll
    // uses at shutdown is the one requests used.
    builder.Services.AddScoped<IServerHandler, ServerHandler>();
    builder.Services.AddScoped<IDownloadQueue, Cyredor.Compute.Local.Proxy.Services.DownloadQueue>();
    builder.Services.AddScoped<IFunctionRequest, FunctionRequest>();
    builder.Services.AddScoped<IPersistentIdCache, PersistentIdCache>();
    builder.Services.AddScoped<IDrameZoServiceFactory, DrameZoServiceFactory>();
    builder.Services.AddScoped<ILocalDiskStorage, LocalDiskStorage>();
    builder.Services.AddSingleton<IProcessManager, ProcessManager>();
    builder.Services.AddSingleton<IDownloader, Downloader>();
    builder.Services.AddSingleton<IFileSystem, FileSystem>();
    builder.Services.AddSingleton<IComputeLocalConfig, ComputeLocalConfig>();
    // Registers IHttpClientFactory so services can take pooled HttpClient instances.
    builder.Services.AddHttpClient();
    // LibraryUsageService starts and stops with the host.
    builder.Services.AddHostedService<LibraryUsageService>();

    // The socket path is tied to the executable's folder rather than the working directory. A
    // leftover file at that path would make the Unix socket bind fail, which is why it is deleted
    // first.
    var proxyUdsSocketPath = Path.Join(
        Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
        "sock.tmp");
    // Override any existing unix socket
    if (File.Exists(proxyUdsSocketPath))
        File.Delete(proxyUdsSocketPath);

    // Serilog takes its sinks and levels from app configuration. This same logger instance is used
    // directly in the lifetime callbacks below.
    var logger = new LoggerConfiguration()
        .ReadFrom.Configuration(builder.Configuration)
        .CreateLogger();

    // Clear default providers and add serilog
    builder.Logging.ClearProviders();
    // After ClearProviders, every ILogger resolved from DI writes only through Serilog.
    builder.Logging.AddSerilog(logger);

    // The order of the two Listen calls matters: the startup callback expects the socket address
    // first and the TCP address second.
    builder.WebHost.ConfigureKestrel(options =>
    {
        // Open unix socket and tcp socket
        options.ListenUnixSocket(proxyUdsSocketPath);
        // Port 0 asks the OS for any free port, and binding to loopback keeps it reachable only
        // from this machine. The real port is known only once the server starts.
        options.Listen(IPAddress.Loopback, 0);
    });

    var app = builder.Build();
    // Responses that end with an error status and no body are re-run through the pipeline with the
    // path "/passthrough". Whatever endpoint is mapped there then handles them, for example
    // unmatched routes that would otherwise return 404.
    app.UseStatusCodePagesWithReExecute("/passthrough");
    app.MapControllers();

    // Register takes an Action, so this async lambda is not awaited by the host. Startup counts as
    // done at the first await, and the migration, cleanup and semaphore release go on in the
    // background while requests may already be served.
    app.Lifetime.ApplicationStarted.Register(async () =>
    {
        Config.Mode = ConfigMode.PROXY; // do not change, key to local proxy working
        // IServerAddressesFeature holds the bound addresses only after the server is listening,
        // which is why this code runs in ApplicationStarted.
        var server = app.Services.GetRequiredService<IServer>();
        var addressFeature = server.Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!;
        var addresses = addressFeature.Addresses.ToArray();
        var ipPort = addresses[1].Split(":")[2];
        var localAddress = new[]
        {
            ipPort,
            proxyUdsSocketPath
        };
        // Write on local machine on $LocalAppData/Cyredor/Compute/localProxy.txt
        var localProxyFilePath = Path.Join(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Cyredor",
            "Compute",
            "localProxy.txt");
        // Both addresses are published only after the server is listening: first the TCP port,
        // then the socket path. Readers depend on this line order. The folder is made on a first run.
        Directory.CreateDirectory(Path.GetDirectoryName(localProxyFilePath)!);
        // WriteAllLinesAsync replaces any earlier file, so readers see only this run's port and
        // socket path.
        await File.WriteAllLinesAsync(localProxyFilePath, localAddress);

        // Update calc inputs
        using (var scope = app.Services.CreateScope())
        {
            // The refresh below runs only when the database was at exactly targetInitialMigration
            // before Migrate and ends at exactly targetFinalMigration after it.
            const string targetInitialMigration = "20231108170028_client-name-stats";
            const string targetFinalMigration = "20240930135847_optional-inputs";
            var dbContext = scope.ServiceProvider.GetRequiredService<ComputeLocalContext>();
            var appliedMigrations = dbContext.Database.GetAppliedMigrations();
            // An empty database gives "", which never equals the initial target, so a fresh
            // database skips the refresh.
            var currentMigration = appliedMigrations.Any() ? appliedMigrations.Last() : "";
            // Migrate must run between the two reads so that currentMigration and newMigration
            // bracket the migrations applied in this start.
            dbContext.Database.Migrate();
            var newMigration = dbContext.Database.GetAppliedMigrations().Last();
            // Only update calc metadata if the db was updated from the target to final migration
            try
            {
                // Example: a database at the initial migration that migrates to the final one gets
                // the refresh. On the next start currentMigration is already the final one, so the
                // refresh does not run again, even if it failed this time.
                if (currentMigration == targetInitialMigration && newMigration == targetFinalMigration)
                {
                    // Get all calcs grouped by both library version id and remote server, to reduce number of calls necessary
                    var calcFilters = dbContext.Calcs
                        .Include(c => c.Inputs)
                        .Include(c => c.RemoteServer)
                        .ToList()
                        .GroupBy(c => new { c.LibraryVersionId, c.RemoteServer });
                    // Grouping is done in memory after ToList, so each group makes one remote
                    // call. For example, five calcs spread over two library versions on one server
                    // need two calls, not five.
                    foreach (var calcGroup in calcFilters)
                    {
                        // Get the libraryVersionId and remote server associated with this group
                        var libraryVersionId = calcGroup.Key.LibraryVersionId;
                        var remoteServer = calcGroup.Key.RemoteServer;

                        // Create a connection to the remote as we are almost certainly not in a request to use the server handler
                        var connection = new Connection { ServerAddress = remoteServer.ServerUrl };
                        // .Result blocks this callback's thread until the remote call completes; a
                        // failure surfaces as an exception caught below.
                        var remoteCalcsResult = Call.GetCalcsAsync(connection, libraryVersionId, io: true).Result;
                        foreach (var localCalc in calcGroup)
                        {
                            var remoteCalc = remoteCalcsResult.Find(c => c.CalcId == localCalc.CalcId);
                            // A calc or input missing on the remote side throws before
                            // SaveChanges, so none of the edits from earlier groups are saved
                            // either. The refresh is all or nothing.
                            if (remoteCalc == null) throw new Exception("could not find remote calc");
                            foreach (var localInput in localCalc.Inputs)
                            {
                                var remoteInput = remoteCalc.Inputs.Find(i => i.InputId == localInput.InputId);
                                if (remoteInput == null) throw new Exception("could not find remote input");
                                // These assignments change tracked entities only; nothing reaches
                                // the database until the single SaveChanges after all groups.
                                localInput.DefaultValue = remoteInput.DefaultValue;
                                localInput.IsOptional = remoteInput.IsOptional;
                            }
                        }
                    }
                    dbContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // The exception text includes its stack trace. Startup goes on to disk cleanup
                // either way.
                logger.Error($"Error updating calc inputs:\t{e}");
            }
        }

        // Resolving the singleton here creates it during startup rather than on first use.
        var downloader = app.Services.GetRequiredService<IDownloader>();

        // Initialise local disk storage
        using (var scope2 = app.Services.CreateScope())
        {
            // ILocalDiskStorage is scoped, so it must come from a created scope rather than the
            // root provider; disposing scope2 disposes it.
            var localDiskStorage = scope2.ServiceProvider.GetRequiredService<ILocalDiskStorage>();

            try
            {
                // Each cleanup step has its own try, so a failure deleting old versions does not
                // skip the unused-library cleanup.
                await localDiskStorage.DeleteOldLibraryVersionsAsync();
            }
            catch (Exception e)
            {
                logger.Error($"Error deleting old library versions from local disk:\t{e}");
            }

            try
            {
                await localDiskStorage.DeleteUnUsedLibraryUsageAsync();
            }
            catch (Exception e)
            {
                logger.Error($"Error deleting unused libraries from local disk:\t{e}");
            }
        }

        // This is logged before the semaphore release, so it appears even when the release fails.
        logger.Information("proxy started");
        // Release startup lock
        try
        {
            // OpenExisting throws when no semaphore with this name exists, for example when
            // nothing set one up before the proxy started. The catch logs that case. Release adds
            // one to the count, letting one waiting process continue.
            using var semaphore = Semaphore.OpenExisting("DRAMEZO_PROXY_STARTUP_SEMAPHORE");
            // Release one
            semaphore.Release();
        }
        catch
        {
            logger.Error("error triggering startup semaphore");
        }
    });

    app.Lifetime.ApplicationStopping.Register(async () =>
    {
        var processHandler = app.Services.GetRequiredService<IProcessManager>();
        // Runs when shutdown begins, ending child processes before the host stops.
        processHandler.KillAll();
    });
    // Blocks until the host shuts down.
    app.Run();
}

namespace Windows.Win32
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.Versioning;
    using global::Windows.Win32.Foundation;
    using global::Windows.Win32.Security;
    using global::Windows.Win32.Security.Authorization;
    using global::Windows.Win32.System.Threading;

    /// <summary>
    /// Declares native Win32 entry points from AdvApi32, Kernel32 and UserEnv, with DLL lookup
    /// limited to System32. Overloads that take string, ref, out or Span pin those managed values
    /// with fixed and forward the raw pointers to the extern of the same name.
    /// </summary>
    internal static class PInvoke
    {
        /// <summary>
        /// Attribute key passed to UpdateProcThreadAttribute to attach a SECURITY_CAPABILITIES
        /// value to an attribute list.
        /// </summary>
        internal const uint PROC_THREAD_ATTRIBUTE_SECURITY_CAPABILITIES = 0x00020009;

        /// <summary>
        /// Attributes flag for SID_AND_ATTRIBUTES entries, such as the capability array passed to
        /// CreateAppContainerProfile.
        /// </summary>
        internal const int SE_GROUP_ENABLED = 4;

        /// <summary>
        /// Access right that lets a semaphore opened through native calls be released.
        /// </summary>
        internal const uint SEMAPHORE_MODIFY_STATE = (uint)0x0002;

        /// <inheritdoc cref="CreateWellKnownSid(WELL_KNOWN_SID_TYPE, Foundation.PSID, Foundation.PSID, uint*)"/>
        [SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe BOOL CreateWellKnownSid(WELL_KNOWN_SID_TYPE WellKnownSidType, Foundation.PSID DomainSid, Foundation.PSID pSid, ref uint cbSid)
        {
            // Pins cbSid so the native call can read and write it in place; on return it holds
            // whatever byte count the native side wrote.
            fixed (uint* cbSidLocal = &cbSid)
            {
                var __result = CreateWellKnownSid(WellKnownSidType, DomainSid, pSid, cbSidLocal);
                return __result;
            }
        }

        /// <summary>
        /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error after
        /// a FALSE result. Imports that return WIN32_ERROR, uint or HRESULT omit it because they
        /// report the code directly.
        /// </summary>
        [DllImport("AdvApi32", ExactSpelling = true, EntryPoint = "CreateWellKnownSid", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe BOOL CreateWellKnownSid(WELL_KNOWN_SID_TYPE WellKnownSidType, Foundation.PSID DomainSid, Foundation.PSID pSid, uint* cbSid);

        [DllImport("AdvApi32", ExactSpelling = true, EntryPoint = "FreeSid")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe void* FreeSid(Foundation.PSID pSid);

        /// <inheritdoc cref="GetNamedSecurityInfo(PCWSTR, SE_OBJECT_TYPE, OBJECT_SECURITY_INFORMATION, Foundation.PSID*, Foundation.PSID*, ACL**, ACL**, PSECURITY_DESCRIPTOR*)"/>
        [SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe WIN32_ERROR GetNamedSecurityInfo(string pObjectName, SE_OBJECT_TYPE ObjectType, OBJECT_SECURITY_INFORMATION SecurityInfo, Foundation.PSID* ppsidOwner, Foundation.PSID* ppsidGroup, ACL** ppDacl, ACL** ppSacl, out PSECURITY_DESCRIPTOR ppSecurityDescriptor)
        {
            // Pinning a .NET string gives a pointer to null-terminated UTF-16 text, which matches
            // PCWSTR. The security descriptor pointer is written through the pinned address of the
            // out parameter.
            fixed (char* pObjectNameLocal = pObjectName)
            fixed (PSECURITY_DESCRIPTOR* ppSecurityDescriptorLocal = &ppSecurityDescriptor)
            {
                WIN32_ERROR __result = GetNamedSecurityInfo((PCWSTR)pObjectNameLocal, ObjectType, SecurityInfo, ppsidOwner, ppsidGroup, ppDacl, ppSacl, ppSecurityDescriptorLocal);
                return __result;
            }
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        [DllImport("AdvApi32", ExactSpelling = true, EntryPoint = "GetNamedSecurityInfoW")]
        internal static extern unsafe WIN32_ERROR GetNamedSecurityInfo(PCWSTR pObjectName, SE_OBJECT_TYPE ObjectType, OBJECT_SECURITY_INFORMATION SecurityInfo, [Optional] Foundation.PSID* ppsidOwner, [Optional] Foundation.PSID* ppsidGroup, [Optional] ACL** ppDacl, [Optional] ACL** ppSacl, PSECURITY_DESCRIPTOR* ppSecurityDescriptor);

        /// <summary>
        /// Builds a new ACL from the explicit entries plus the optional OldAcl and returns it
        /// through NewAcl. The result is a status code, not a BOOL.
        /// </summary>
        [DllImport("AdvApi32", ExactSpelling = true, EntryPoint = "SetEntriesInAclW")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe uint SetEntriesInAcl(uint cCountOfExplicitEntries, [Optional] EXPLICIT_ACCESS_W* pListOfExplicitEntries, [Optional] ACL* OldAcl, ACL** NewAcl);

        /// <summary>
        /// Takes a writable PWSTR and has no string overload, so callers must pin their own mutable
        /// buffer.
        /// </summary>
        [DllImport("AdvApi32", ExactSpelling = true, EntryPoint = "SetNamedSecurityInfoW")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe uint SetNamedSecurityInfo(PWSTR pObjectName, SE_OBJECT_TYPE ObjectType, OBJECT_SECURITY_INFORMATION SecurityInfo, Foundation.PSID psidOwner, Foundation.PSID psidGroup, [Optional] ACL* pDacl, [Optional] ACL* pSacl);

        /// <summary>
        /// Pairs with InitializeProcThreadAttributeList and takes the same list pointer that was
        /// initialized.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        [DllImport("Kernel32", ExactSpelling = true, EntryPoint = "DeleteProcThreadAttributeList")]
        internal static extern void DeleteProcThreadAttributeList(LPPROC_THREAD_ATTRIBUTE_LIST lpAttributeList);

        /// <inheritdoc cref="InitializeProcThreadAttributeList(LPPROC_THREAD_ATTRIBUTE_LIST, uint, uint, nuint*)"/>
        [SupportedOSPlatform("windows6.0.6000")]
        internal static unsafe Windows.Win32.Foundation.BOOL InitializeProcThreadAttributeList(LPPROC_THREAD_ATTRIBUTE_LIST lpAttributeList, uint dwAttributeCount, uint dwFlags, out nuint lpSize)
        {
            // lpSize is pinned and written by the native call, so the caller receives the size
            // value even when the call returns FALSE.
            fixed (nuint* lpSizeLocal = &lpSize)
            {
                Windows.Win32.Foundation.BOOL __result = InitializeProcThreadAttributeList(lpAttributeList, dwAttributeCount, dwFlags, lpSizeLocal);
                return __result;
            }
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        [DllImport("Kernel32", ExactSpelling = true, EntryPoint = "InitializeProcThreadAttributeList", SetLastError = true)]
        internal static extern unsafe Windows.Win32.Foundation.BOOL InitializeProcThreadAttributeList(LPPROC_THREAD_ATTRIBUTE_LIST lpAttributeList, uint dwAttributeCount, uint dwFlags, nuint* lpSize);

        /// <summary>
        /// lpValue points at the attribute's data and cbSize gives its length in bytes; Attribute
        /// is a key such as PROC_THREAD_ATTRIBUTE_SECURITY_CAPABILITIES.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        [DllImport("Kernel32", ExactSpelling = true, EntryPoint = "UpdateProcThreadAttribute", SetLastError = true)]
        internal static extern unsafe Windows.Win32.Foundation.BOOL UpdateProcThreadAttribute(LPPROC_THREAD_ATTRIBUTE_LIST lpAttributeList, uint dwFlags, nuint Attribute, [Optional] void* lpValue, nuint cbSize, [Optional] void* lpPreviousValue, [Optional] nuint* lpReturnSize);

        /// <summary>
        /// lpCommandLine is a writable PWSTR, unlike the other string parameters, so it needs a
        /// mutable buffer rather than a pinned read-only string.
        /// </summary>
        [DllImport("Kernel32", ExactSpelling = true, EntryPoint = "CreateProcessW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe BOOL CreateProcess(PCWSTR lpApplicationName, PWSTR lpCommandLine, [Optional] SECURITY_ATTRIBUTES* lpProcessAttributes, [Optional] SECURITY_ATTRIBUTES* lpThreadAttributes, BOOL bInheritHandles, Windows.Win32.System.Threading.PROCESS_CREATION_FLAGS dwCreationFlags, [Optional] void* lpEnvironment, PCWSTR lpCurrentDirectory, Windows.Win32.System.Threading.STARTUPINFOW* lpStartupInfo, Windows.Win32.System.Threading.PROCESS_INFORMATION* lpProcessInformation);

        /// <summary>
        /// Closes one native handle, for example the process and thread handles from
        /// PROCESS_INFORMATION; the result is FALSE on failure.
        /// </summary>
        [DllImport("Kernel32", ExactSpelling = true, EntryPoint = "CloseHandle", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern Windows.Win32.Foundation.BOOL CloseHandle(Foundation.HANDLE hObject);

        /// <summary>
        /// Returns an HRESULT and writes the new container SID through ppSidAppContainerSid.
        /// </summary>
        [DllImport("UserEnv", ExactSpelling = true, EntryPoint = "CreateAppContainerProfile")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows8.0")]
        internal static extern unsafe HRESULT CreateAppContainerProfile(PCWSTR pszAppContainerName, PCWSTR pszDisplayName, PCWSTR pszDescription, [Optional] SID_AND_ATTRIBUTES* pCapabilities, uint dwCapabilityCount, Foundation.PSID* ppSidAppContainerSid);

        /// <inheritdoc cref="CreateAppContainerProfile(PCWSTR, PCWSTR, PCWSTR, SID_AND_ATTRIBUTES*, uint, Foundation.PSID*)"/>
        [SupportedOSPlatform("windows8.0")]
        internal static unsafe HRESULT CreateAppContainerProfile(string pszAppContainerName, string pszDisplayName, string pszDescription, Span<SID_AND_ATTRIBUTES> pCapabilities, out Foundation.PSID ppSidAppContainerSid)
        {
            // Pins every argument at once. An empty capability span pins to a null pointer with
            // count 0; a span of two entries passes a pointer to the first entry and count 2.
            fixed (Foundation.PSID* ppSidAppContainerSidLocal = &ppSidAppContainerSid)
            fixed (SID_AND_ATTRIBUTES* pCapabilitiesLocal = &pCapabilities.GetPinnableReference())
            fixed (char* pszDescriptionLocal = pszDescription)
            fixed (char* pszDisplayNameLocal = pszDisplayName)
            fixed (char* pszAppContainerNameLocal = pszAppContainerName)
            {
                HRESULT __result = CreateAppContainerProfile((PCWSTR)pszAppContainerNameLocal, (PCWSTR)pszDisplayNameLocal, (PCWSTR)pszDescriptionLocal, pCapabilitiesLocal, (uint)pCapabilities.Length, ppSidAppContainerSidLocal);
                return __result;
            }
        }

        /// <inheritdoc cref="DeriveAppContainerSidFromAppContainerName(PCWSTR, Foundation.PSID*)"/>
        [SupportedOSPlatform("windows8.0")]
        internal static unsafe HRESULT DeriveAppContainerSidFromAppContainerName(string pszAppContainerName, out Foundation.PSID ppsidAppContainerSid)
        {
            // Pins the name and the out SID slot, then returns the native HRESULT unchanged.
            fixed (Foundation.PSID* ppsidAppContainerSidLocal = &ppsidAppContainerSid)
            fixed (char* pszAppContainerNameLocal = pszAppContainerName)
            {
                HRESULT __result = DeriveAppContainerSidFromAppContainerName((PCWSTR)pszAppContainerNameLocal, ppsidAppContainerSidLocal);
                return __result;
            }
        }

        /// <summary>
        /// Gives the container SID for an existing name as an HRESULT plus an out SID pointer.
        /// </summary>
        [DllImport("UserEnv", ExactSpelling = true, EntryPoint = "DeriveAppContainerSidFromAppContainerName")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows8.0")]
        internal static extern unsafe HRESULT DeriveAppContainerSidFromAppContainerName(PCWSTR pszAppContainerName, Foundation.PSID* ppsidAppContainerSid);
    }
}

namespace Windows.Win32.System.Threading
{
    using global::System;
    using global::System.Diagnostics;

    /// <summary>
    /// Pointer to a PROC_THREAD_ATTRIBUTE_LIST.
    /// </summary>
    /// <threadsafety instance="false" static="true"/>
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    internal readonly unsafe struct LPPROC_THREAD_ATTRIBUTE_LIST : IEquatable<LPPROC_THREAD_ATTRIBUTE_LIST>
    {
        /// <summary>
        /// The raw value of this pointer.
        /// </summary>
        internal readonly void* Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="LPPROC_THREAD_ATTRIBUTE_LIST"/> struct.
        /// </summary>
        /// <param name="value">The raw value of the pointer.</param>
        internal LPPROC_THREAD_ATTRIBUTE_LIST(void* value)
        {
            // Any pointer, null included, is stored as is. The struct never allocates or frees, so
            // the caller keeps ownership of the attribute list memory.
            Value = value;
        }

        /// <summary>
        /// Returns the raw value of the pointer.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public static implicit operator void*(LPPROC_THREAD_ATTRIBUTE_LIST value) => value.Value;

        /// <summary>
        /// Returns the pointer from the raw value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public static explicit operator LPPROC_THREAD_ATTRIBUTE_LIST(void* value) => new LPPROC_THREAD_ATTRIBUTE_LIST(value);

        /// <summary>
        /// Determines whether two <see cref="LPPROC_THREAD_ATTRIBUTE_LIST"/> instances are equal.
        /// </summary>
        /// <param name="left">One instance to compare.</param>
        /// <param name="right">The other instance to compare.</param>
        /// <returns><see langword="true"/> if the <paramref name="left"/> equals the <paramref name="right"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(LPPROC_THREAD_ATTRIBUTE_LIST left, LPPROC_THREAD_ATTRIBUTE_LIST right) => left.Value == right.Value;

        /// <summary>
        /// Determines whether two <see cref="LPPROC_THREAD_ATTRIBUTE_LIST"/> instances are not equal.
        /// </summary>
        /// <param name="left">One instance to compare.</param>
        /// <param name="right">The other instance to compare.</param>
        /// <returns><see langword="true"/> if the <paramref name="left"/> does not equal the <paramref name="right"/>; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(LPPROC_THREAD_ATTRIBUTE_LIST left, LPPROC_THREAD_ATTRIBUTE_LIST right) => !(left == right);

        /// <inheritdoc />
        public bool Equals(LPPROC_THREAD_ATTRIBUTE_LIST other) => this == other;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is LPPROC_THREAD_ATTRIBUTE_LIST value && Equals(value);

        /// <inheritdoc />
        public override int GetHashCode() => unchecked((int)(long)Value);
    }
}
