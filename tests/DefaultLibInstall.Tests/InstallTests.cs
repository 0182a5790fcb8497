/*
 * Runs the DownloadLink assembly's Main twice in a settings folder with no proxy installed. The
 * first run, with no excel.txt, must create a single enabled entry for library 14 at version 1.1.0
 * with UserVersion latest. The second run starts from a disabled entry pinned to 1.0.0 and must
 * leave exactly one entry, enabled, on latest and 1.1.0.
 */
using System.Runtime.CompilerServices;
using Cyredor.Compute.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DefaultLibInstall.Tests;

public class InstallTests
{
    /// <summary>
    /// Reading Settings in the module initializer runs this initializer, so the data home is set
    /// before Main runs.
    /// </summary>
    private static readonly string DataHome = StandIn.UseDataHome("defaultlibinstall");
    private static readonly string Settings = Path.Combine(DataHome, "Cyredor", "Compute");

    // the proxy was never installed here: no Local/Proxy folder, no proxy to warm up
    [ModuleInitializer]
    public static void Init() => Directory.CreateDirectory(Settings);

    [Fact]
    public void MainInstallsTheDefaultLibraryAndReenablesIt()
    {
        StandIn.Start();
        var main = typeof(DownloadLink).Assembly.EntryPoint!;
        var excel = Path.Combine(Settings, "excel.txt");
        main.Invoke(null, new object[] { Array.Empty<string>() });
        var entry = (JObject)Assert.Single(JArray.Parse(File.ReadAllText(excel)));
        Assert.Equal(("latest", "1.1.0", 14, true), ((string)entry["UserVersion"]!, (string)entry["LatestVersion"]!, (int)entry["LibraryId"]!, (bool)entry["Enabled"]!));

        // A disabled service pinned to an older version, to show that the second run re-enables it
        // and moves it back to latest.
        File.WriteAllText(excel, "[{\"Name\":\"old\",\"LatestVersion\":\"1.0.0\",\"UserVersion\":\"1.0.0\",\"LibraryId\":14,\"Enabled\":false}]");
        main.Invoke(null, new object[] { Array.Empty<string>() });
        entry = (JObject)Assert.Single(JArray.Parse(File.ReadAllText(excel)));
        Assert.Equal(("latest", "1.1.0", true), ((string)entry["UserVersion"]!, (string)entry["LatestVersion"]!, (bool)entry["Enabled"]!));
    }
}
