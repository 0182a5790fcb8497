using System.Diagnostics;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Cyredor.Compute.Tests;

/// <summary>
/// Starts stubs/ComputeApi once for a test process and writes the per-user settings that point
/// Connect at it: auth.json (the sign-in authority) at once, since Connect reads it once;
/// server.txt, pdfService.txt and the sign-in variables when started. The stand-in's certificate
/// lives in /tmp/cyredor-compute-cert, which test.runsettings names as SSL_CERT_FILE.
/// </summary>
public static class StandIn
{
    public const string CertFolder = "/tmp/cyredor-compute-cert";
    public static readonly int Port = FreePort();
    public static readonly string Address = $"https://localhost:{Port}/";
    /// <summary>The stand-in's data folder: its database is compute.db there.</summary>
    public static readonly string Data = Path.Combine(Path.GetTempPath(), "cyredor-computeapi-" + Port);
    private static string _settings = "";
    private static Process? _process;

    /// <summary>
    /// Points LocalApplicationData at a folder of the test process's own and calls Init there;
    /// gives the folder. Call before Connect's Config is first used.
    /// </summary>
    public static string UseDataHome(string name)
    {
        var dataHome = Path.Combine(Path.GetTempPath(), $"cyredor-{name}-tests-{Environment.ProcessId}");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        Init(Path.Combine(dataHome, "Cyredor", "Compute"));
        return dataHome;
    }

    /// <summary>Call before Connect's Config is first used.</summary>
    public static void Init(string settingsFolder)
    {
        _settings = settingsFolder;
        Directory.CreateDirectory(settingsFolder);
        File.WriteAllText(Path.Combine(settingsFolder, "auth.json"), $"{{\"authority\": \"{Address}\"}}");
        Environment.SetEnvironmentVariable("COMPUTE_CLIENTID", "test-client");
        Environment.SetEnvironmentVariable("COMPUTE_CLIENTSECRET", "test-secret");
    }

    public static void Start()
    {
        File.WriteAllText(Path.Combine(_settings, "server.txt"), Address + "api/");
        File.WriteAllText(Path.Combine(_settings, "pdfService.txt"), Address + "pdf");
        if (_process != null) return;
        var output = Regex.Match(AppContext.BaseDirectory, @"^(.*)[/\\]tests[/\\][^/\\]+[/\\]bin[/\\]([^/\\]+)");
        var dll = Path.Combine(output.Groups[1].Value, "stubs", "ComputeApi", "bin", output.Groups[2].Value, "net10.0", "ComputeApi.dll");
        var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Port} --data \"{Data}\" --cert {CertFolder}") { RedirectStandardOutput = true };
        info.Environment["COMPUTE_CLIENTID"] = "test-client";
        info.Environment["COMPUTE_CLIENTSECRET"] = "test-secret";
        Directory.CreateDirectory(CertFolder);
        // one process at a time, so that the first writes the certificate and the others reuse it
        using var certLock = Lock();
        _process = Process.Start(info)!;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { _process.Kill(true); } catch (InvalidOperationException) { } };
        var started = new TaskCompletionSource();
        _process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Application started") == true) started.TrySetResult(); };
        _process.BeginOutputReadLine();
        if (!started.Task.Wait(TimeSpan.FromSeconds(60))) throw new Exception("The stand-in server did not start");
    }

    private static FileStream Lock()
    {
        for (int i = 0; ; i++)
        {
            try { return new FileStream(CertFolder + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) when (i < 600) { Thread.Sleep(100); }
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
