/*
 * Tests for each proxy route, sharing one proxy process that Proxy.Start launches on first use
 * beside the StandIn server, so every test sees the installs, rows and files the others leave
 * behind. Clients reach it either through a Connect Connection in LATEST mode or through a plain
 * HttpClient whose dramezo-server header names the remote API. Tests that need a library installed
 * queue the install themselves and then poll with Proxy.Eventually, because the routes return
 * before the proxy's background work ends. State is read straight from the proxy's SQLite database
 * through Proxy.Db, and one test restarts the proxy on an older migration.
 */
using System.Net;
using System.Text;
using Cyredor.Compute.Connect;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Tests;
using Microsoft.EntityFrameworkCore;
using Xunit;
using RemoteCalc = Cyredor.Compute.Models.Calc;

namespace Cyredor.Compute.Local.Proxy.Tests;

/// <summary>Each route of the proxy, as the desktop clients reach it: Connect in LATEST mode, or plain HTTP.</summary>
public class ProxyTests
{
    /// <summary>
    /// Persistent calc id used by Moment and by the run-by-persistent-id test; the expected results
    /// in this class all equal w·L²/8 of the inputs sent, e.g. w=2, L=4 gives 2·16/8 = 4.
    /// </summary>
    private const string MomentId = "5d6f2a3e-1b7c-4c1e-9a43-2f1e8a0b7c11";

    /// <summary>
    /// Starts the proxy first so that it is running and has written its address before the
    /// Connection is built; the start-up test checks that the connection's ServerAddress is that
    /// address.
    /// </summary>
    private static Connection Latest()
    {
        Proxy.Start();
        return new Connection(ConfigMode.LATEST);
    }

    /// <summary>
    /// The header tells the proxy which remote server a request belongs to; the warm-up test shows
    /// that an unknown value gets a different answer for the same library version.
    /// </summary>
    private static HttpClient Http()
    {
        Proxy.Start();
        var client = new HttpClient { BaseAddress = new Uri(Proxy.Address) };
        client.DefaultRequestHeaders.Add("dramezo-server", StandIn.Address + "api/");
        return client;
    }

    private static StringContent Body(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Single throws unless the remote returns exactly one calc for the persistent id.
    /// </summary>
    private static async Task<RemoteCalc> Moment(Connection connection) =>
        (await Call.GetCalcsByPersistentCalcIdAsync(connection, MomentId, fields: "io")).Single();

    /// <summary>
    /// Both the database row and the DLL on disk must be present; the file check matches the DLL in
    /// any subfolder of Local.
    /// </summary>
    private static bool Installed(int libraryVersionId)
    {
        using var db = Proxy.Db();
        return db.LocalLibraryVersions.Any(l => l.LibraryVersionId == libraryVersionId && l.InstallationStatus == (int)InstallationStatus.Installed)
            && Directory.GetFiles(Path.Combine(Proxy.Settings, "Local"), "Cyredor.Compute.SampleLibrary.dll", SearchOption.AllDirectories).Any();
    }

    /// <summary>
    /// The database was left at init-db by Proxy.Launch, so these three applied migrations show
    /// that start-up brought it up to the latest one.
    /// </summary>
    [Fact]
    public async Task StartUpMigratesAnInitDbDatabaseAndPublishesTheProxy()
    {
        var connection = Latest();
        using (var db = Proxy.Db())
        {
            Assert.Equal(new[] { "20220913145238_init-db", "20231108170028_client-name-stats", "20240930135847_optional-inputs" }, db.Database.GetAppliedMigrations());
            Assert.Equal(2, db.RemoteServers.Count(s => s.ServerId <= 2));
        }
        Assert.Equal(Proxy.Address, connection.ServerAddress);
        Assert.Equal(StandIn.Address + "api/", connection.RemoteServerAddress);
        Assert.Equal(HttpStatusCode.OK, (await Http().SendAsync(new HttpRequestMessage(HttpMethod.Head, "/alive"))).StatusCode);
    }

    [Fact]
    public async Task OtherApiCallsPassThroughToTheRemote()
    {
        var connection = Latest();
        Assert.Equal(14, Assert.Single(await Call.GetLibrariesAsync(connection)).LibraryId);
        await Assert.ThrowsAsync<Exception>(() => Call.GetLibraryAsync(connection, 999));
    }

    /// <summary>
    /// Each run is checked against w·L²/8: 2·4²/8 = 4, then 8/8 = 1 and 16/8 = 2 for the batch,
    /// then 1·2²/8 = 0.5 once installed.
    /// </summary>
    [Fact]
    public async Task CalcRecordsRunSingleAndBatchAndRecordLocalUsageOnceInstalled()
    {
        var connection = Latest();
        var moment = await Moment(connection);
        var single = await Call.ExecuteCalculationAsync(connection, moment, false, new Dictionary<string, object> { ["w"] = 2.0, ["L"] = 4.0 });
        Assert.Equal(4.0, ((DrameZoResult)Json.ParseResultJson(single.Output)).DrameZoResultItems[0].Value);

        using (var controller = new CallController(new CallConfiguration(), connection))
        {
            // Both calls are started before WhenAll, which keeps input order, so the results
            // compare in the order 8 then 16.
            var calls = new[] { 8.0, 16.0 }.Select(w => controller.ExecuteCalculation(new CallInput(moment, new Dictionary<string, object?> { ["w"] = w, ["L"] = 1.0 }))).ToList();
            Assert.Equal(new object[] { 1.0, 2.0 }, (await Task.WhenAll(calls)).Select(r => ((DrameZoResult)r.Result!).DrameZoResultItems[0].Value));
        }

        // a remote run queues the install; once installed the proxy checks inputs itself, runs
        // locally (when the local run fails, it runs the calc remotely) and records the usage
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));
        var again = await Call.ExecuteCalculationAsync(connection, moment, false, new Dictionary<string, object> { ["w"] = 1.0, ["L"] = 2.0 });
        Assert.Equal(0.5, ((DrameZoResult)Json.ParseResultJson(again.Output)).DrameZoResultItems[0].Value);
        // The context stays open across polls, and AsNoTracking makes each poll read what the
        // proxy has written since.
        using (var db = Proxy.Db()) Assert.True(Proxy.Eventually(() => db.LocalLibraryUsage.AsNoTracking().Any(u => u.CalcId == moment.CalcId)));

        // By now the version is installed, so the proxy checks the inputs itself and rejects the
        // body for lacking L.
        var missing = await Http().PostAsync($"/api/calcrecords?calcId={moment.CalcId}", Body("{\"w\": 1}"));
        Assert.Equal("Input L is missing", await missing.Content.ReadAsStringAsync());
        // The remote knows no calc 999, so the proxy answers with its remote-failure text.
        var remoteFailure = await Http().PostAsync("/api/calcrecords?calcId=999", Body("{}"));
        Assert.Equal("Error in call to remote", await remoteFailure.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Restart moves the database down to client-name-stats, so start-up must reapply
    /// optional-inputs, which refreshes the inputs of calcs already installed.
    /// </summary>
    [Fact]
    public async Task AnUpgradeFromClientNameStatsRefreshesTheInputsOfInstalledCalcs()
    {
        var moment = await Moment(Latest());
        await Http().PostAsync($"/download?calcId={moment.CalcId}", null);
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));
        // Done after the install, so an installed calc exists for the upgrade to refresh.
        Proxy.Restart("20231108170028_client-name-stats");
        using (var db = Proxy.Db())
        {
            var label = db.Inputs.Single(i => i.CalcId == moment.CalcId && i.Name == "label");
            Assert.Equal((true, "beam"), (label.IsOptional, label.DefaultValue));
        }
        // Succeeds only because label is now optional with a default.
        var withoutLabel = await Http().PostAsync($"/api/calcrecords?calcId={moment.CalcId}", Body("{\"w\": 1, \"L\": 2}"));
        Assert.Equal(HttpStatusCode.OK, withoutLabel.StatusCode);
    }

    [Fact]
    public async Task CalcsAreFoundAndRunByPersistentId()
    {
        var connection = Latest();
        var record = await Call.ExecuteCalculationAsync(connection, persistentCalcId: MomentId, inputs: new Dictionary<string, object> { ["w"] = 4.0, ["L"] = 2.0 });
        Assert.Equal(2.0, ((DrameZoResult)Json.ParseResultJson(record.Output)).DrameZoResultItems[0].Value);
        // An empty persistentCalcId is rejected with 400 by both the lookup route and the run
        // route.
        Assert.Equal(HttpStatusCode.BadRequest, (await Http().GetAsync("/api/calcs/bypersistentcalcid?persistentCalcId=")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Http().PostAsync("/api/calcrecords/byPersistentCalcId?persistentCalcId=", Body("{}"))).StatusCode);
    }

    [Fact]
    public async Task WarmUpChecksItsIdsAndInstallsTheVersion()
    {
        var connection = Latest();
        var moment = await Moment(connection);
        // Removes every install first so that the warm-up below has a version to install.
        await Http().DeleteAsync("/download");
        Assert.Equal(HttpStatusCode.BadRequest, (await Http().PostAsync("/api/libraryversions/trywarmup", Body("{}"))).StatusCode);
        // A body with both ids is rejected just as one with neither is.
        Assert.Equal(HttpStatusCode.BadRequest, (await Http().PostAsync("/api/libraryversions/trywarmup", Body($"{{\"calcId\": {moment.CalcId}, \"libraryVersionId\": {moment.LibraryVersionId}}}"))).StatusCode);
        await Call.WarmupByLibraryVersion(connection, moment.LibraryVersionId);
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));

        // an installed version asked for by a server the proxy does not know
        var unknown = new HttpClient { BaseAddress = new Uri(Proxy.Address) };
        // A server the proxy has no record of, so the installed version does not count as
        // installed for it.
        unknown.DefaultRequestHeaders.Add("dramezo-server", "https://unknown.test/api/");
        var warmup = await unknown.PostAsync("/api/libraryversions/trywarmup", Body($"{{\"libraryVersionId\": {moment.LibraryVersionId}}}"));
        Assert.Equal((HttpStatusCode.BadRequest, "The library version is not installed for this server"), (warmup.StatusCode, await warmup.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task DownloadsAreQueuedAndDeleted()
    {
        var connection = Latest();
        var moment = await Moment(connection);
        await Http().PostAsync($"/download?calcId={moment.CalcId}", null);
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));
        int serverId;
        // The delete route needs the server id the proxy stored for this version, so it is read
        // from the proxy's own database.
        using (var db = Proxy.Db()) serverId = db.LibraryVersions.Single(v => v.LibraryVersionId == moment.LibraryVersionId).ServerId;

        await Http().DeleteAsync($"/download/{moment.LibraryVersionId}?serverId={serverId}");
        // Asserted without Eventually: deleting one version has finished its work by the time the
        // route answers.
        Assert.False(Installed(moment.LibraryVersionId));
        Assert.False(Directory.Exists(Path.Combine(Proxy.Settings, "Local", $"{serverId}-{moment.LibraryVersionId}")));

        await Http().PostAsync($"/download?calcId={moment.CalcId}", null);
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));
        // with two versions of the library installed, deleting all removes the library too
        var older = (await Call.GetCalcsByPersistentCalcIdAsync(connection, MomentId, latest: false)).Single(c => c.Version == "1.0.0");
        await Http().PostAsync($"/download?calcId={older.CalcId}", null);
        // Counts every installed version, so this holds only because this test's earlier delete
        // left just the two installed here.
        using (var db = Proxy.Db()) Assert.True(Proxy.Eventually(() => db.LocalLibraryVersions.AsNoTracking().Count(l => l.InstallationStatus == (int)InstallationStatus.Installed) == 2));
        await Http().DeleteAsync("/download");
        // With both versions gone, the library row for that server is removed as well.
        using (var db = Proxy.Db()) Assert.Equal((0, 0), (db.LibraryVersions.Count(), db.Libraries.Count(l => l.ServerId == serverId)));
    }

    [Fact]
    public async Task UsageOfEndedHoursIsReportedToTheRemote()
    {
        var connection = Latest();
        var moment = await Moment(connection);
        await Http().PostAsync($"/download?calcId={moment.CalcId}", null);
        Assert.True(Proxy.Eventually(() => Installed(moment.LibraryVersionId)));
        using var db = Proxy.Db();
        var serverId = db.LibraryVersions.Single(v => v.LibraryVersionId == moment.LibraryVersionId).ServerId;
        // Dated two hours back so that its hour has ended and it can be reported; library 14 is
        // the one GetLibrariesAsync returns.
        var usage = new LocalLibraryUsage { CalcId = moment.CalcId, LibraryId = 14, ServerId = serverId, DateUsed = DateTime.UtcNow.AddHours(-2), ClientName = "test", JobNumber = "1" };
        db.LocalLibraryUsage.Add(usage);
        // usage for a server that can't be reached does not hold back the others
        db.Libraries.Add(new Library { LibraryId = 14, ServerId = 1, Name = "", Slug = "", Assembly = "", Repository = "", Provider = "", Visibility = "" });
        // Same date and calc, but for server 1; the Library row added just above gives this usage
        // a library on that server.
        db.LocalLibraryUsage.Add(new LocalLibraryUsage { CalcId = moment.CalcId, LibraryId = 14, ServerId = 1, DateUsed = usage.DateUsed, ClientName = "test", JobNumber = "1" });
        // The polled query uses AsNoTracking because usage is tracked by this context, and a
        // tracked query would hand back that same instance with the Transmitted value saved here.
        db.SaveChanges();
        // the report runs a minute after start, then hourly
        Assert.True(Proxy.Eventually(() => db.LocalLibraryUsage.AsNoTracking().Single(u => u.Id == usage.Id).Transmitted, 120));
    }

    [Fact]
    public async Task TestDataRoutesAnswer()
    {
        var http = Http();
        // Each route answers with fixed text; json is posted first so that the GET that follows
        // finds its content.
        Assert.Equal("alive", await http.GetStringAsync("/testData"));
        Assert.Equal("the proxy is updated", await http.GetStringAsync("/testData/updated"));
        await http.PostAsync("/testData/json", null);
        Assert.Contains("this is the name", await http.GetStringAsync("/testData/json"));
        Assert.Contains("serverUrl", await http.GetStringAsync("/testData/remoteServer"));
        Assert.Equal("working from proxy 2", await http.GetStringAsync("/testData/serviceUdsTest"));
    }
}
