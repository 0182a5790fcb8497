using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Tests;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.Local.Proxy.Tests;

/// <summary>
/// Starts the proxy as a user would, once per test process, beside the stand-in server, on a
/// database that init-db alone had made (so start-up's migration has work to do).
/// </summary>
public static class Proxy
{
    public static readonly string DataHome = StandIn.UseDataHome("proxy");
    public static readonly string Settings = Path.Combine(DataHome, "Cyredor", "Compute");
    public static readonly string WorkFolder = Path.Combine(DataHome, "work");
    public static string Address = "";
    private static Process? _process;

    [ModuleInitializer]
    public static void Init()
    {
        Directory.CreateDirectory(WorkFolder);
    }

    public static ComputeLocalContext Db() =>
        new(new DbContextOptionsBuilder<ComputeLocalContext>().UseSqlite($"Data Source={Path.Combine(WorkFolder, "ac-local.db")}").Options);

    public static void Start()
    {
        StandIn.Start();
        if (_process != null) return;
        Launch("20220913145238_init-db");
    }

    /// <summary>Stops the proxy, moves its database to the migration given and starts it again.</summary>
    public static void Restart(string migration)
    {
        _process!.Kill(true);
        _process.WaitForExit();
        Launch(migration);
    }

    private static void Launch(string migration)
    {
        using (var db = Db()) db.GetService<IMigrator>().Migrate(migration);
        var bin = Regex.Replace(AppContext.BaseDirectory, @"tests[/\\][^/\\]+", "Cyredor.Compute.Local.Proxy");
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(bin, "Cyredor.Compute.Local.Proxy.dll")}\" --contentRoot \"{bin}\"")
        { WorkingDirectory = WorkFolder, RedirectStandardOutput = true };
        _process = Process.Start(info)!;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { _process.Kill(true); } catch (InvalidOperationException) { } };
        var started = new TaskCompletionSource();
        _process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("proxy started") == true) started.TrySetResult(); };
        _process.BeginOutputReadLine();
        if (!started.Task.Wait(TimeSpan.FromSeconds(60))) throw new Exception("The proxy did not start");
        Address = "http://127.0.0.1:" + File.ReadAllLines(Path.Combine(Settings, "localProxy.txt"))[0];
    }

    /// <summary>Waits until the condition holds, as the proxy's background work is not awaited by its routes.</summary>
    public static bool Eventually(Func<bool> condition, int seconds = 30)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(250))
            if (condition()) return true;
        return condition();
    }
}
