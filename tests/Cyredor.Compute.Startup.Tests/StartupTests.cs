/*
 * Runs the Client assembly's Main against the StandIn server with an excel.txt listing three
 * services of library 14, two enabled and one disabled. It checks that one version cache file is
 * written per enabled service, that the file is written back as a single line of JSON, and that
 * each UserVersion is kept as it was, including the disabled service's version.
 */
using System.Runtime.CompilerServices;
using Cyredor.Compute.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyredor.Compute.Startup.Tests;

public class StartupTests
{
    /// <summary>
    /// Setting XDG_DATA_HOME and writing auth.json must happen before Connect's Config is first
    /// read; the module initializer below reads DataHome, which runs this initializer when the
    /// module loads.
    /// </summary>
    private static readonly string DataHome = StandIn.UseDataHome("startup");
    private static readonly string Settings = Path.Combine(DataHome, "Cyredor", "Compute");

    [ModuleInitializer]
    public static void Init() => Directory.CreateDirectory(DataHome);

    [Fact]
    public void MainRefreshesTheEnabledServicesOnly()
    {
        StandIn.Start();
        // Of the three entries, only the two that are enabled should have their versions fetched
        // into the cache.
        var excel = Path.Combine(Settings, "excel.txt");
        File.WriteAllText(excel, """
            [{"Name":"a","LatestVersion":"1.0.0","UserVersion":"latest","LibraryId":14,"Enabled":true},
             {"Name":"b","LatestVersion":"1.0.0","UserVersion":"1.0.0","LibraryId":14,"Enabled":true},
             {"Name":"c","LatestVersion":"0.1.0","UserVersion":"9.9.9","LibraryId":14,"Enabled":false}]
            """);
        typeof(Client).Assembly.EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() });

        // both enabled versions were fetched into the cache; the file was written back as one line
        Assert.Equal(2, Directory.GetFiles(Settings, "libraryversion*_cache.json").Length);
        var services = JArray.Parse(File.ReadAllText(excel));
        Assert.Single(File.ReadAllLines(excel));
        Assert.Equal(new[] { "latest", "1.0.0", "9.9.9" }, services.Select(s => (string)s["UserVersion"]!));
    }
}
