/*
 * Tests how Connection chooses ServerAddress and RemoteServerAddress for each ConfigMode, reading
 * the server file, the proxy file and the dramezo_proxysocket variable. The tests share these
 * files on disk, so each one calls Clean first and last to keep leftovers from changing another
 * test's result.
 */
using Xunit;

namespace Cyredor.Compute.Connect.Tests;

public class ConnectionTests
{
    private static void Clean()
    {
        // A missing file is not an error for File.Delete, so Clean can run before either file
        // exists.
        File.Delete(Config.ServerConfigFilepath);
        File.Delete(Config.ProxyConfigFilePath);
        Environment.SetEnvironmentVariable("dramezo_proxysocket", null);
    }

    [Fact]
    public void RemoteAddressComesFromServerTxtWhenHttps()
    {
        Clean();
        Assert.Equal(Config.DefaultRemoteServer, new Connection(ConfigMode.LATEST).ServerAddress);
        // Spaces and a newline surround the address on purpose; the expected values show they are
        // trimmed.
        File.WriteAllText(Config.ServerConfigFilepath, " https://compute.test/api/ \n");
        var connection = new Connection(ConfigMode.PROXY);
        Assert.Equal("https://compute.test/api/", connection.ServerAddress);
        Assert.Equal("https://compute.test/api/", connection.RemoteServerAddress);
        // An http address is not taken, and the default remote server is used instead.
        File.WriteAllText(Config.ServerConfigFilepath, "http://compute.test/api/");
        Assert.Equal(Config.DefaultRemoteServer, new Connection(ConfigMode.PROXY).ServerAddress);
        Clean();
    }

    [Fact]
    public void LatestUsesTheLocalProxyOnlyWhileItAnswers()
    {
        Clean();
        File.WriteAllText(Config.ServerConfigFilepath, "https://compute.test/api/");
        using (var proxy = new Recorder(r => (200, "")))
        {
            // The proxy file's first line is the proxy's port; its second is a socket path.
            File.WriteAllLines(Config.ProxyConfigFilePath, new[] { proxy.Port.ToString(), "/tmp/none.sock" });
            var connection = new Connection(ConfigMode.LATEST);
            // While the proxy answers, it becomes ServerAddress, and the server file's address
            // stays the remote one.
            Assert.Equal(proxy.Address, connection.ServerAddress);
            Assert.Equal("https://compute.test/api/", connection.RemoteServerAddress);
            Assert.Contains(proxy.Requests, r => r.Method == "HEAD" && r.PathAndQuery == "/alive");
        }
        // the proxy is gone: back to the remote server
        Assert.Equal("https://compute.test/api/", new Connection(ConfigMode.LATEST).ServerAddress);
        Clean();
    }

    [Fact]
    public void FunctionServiceTakesTheSocketFromTheEnvironmentOrFails()
    {
        Clean();
        // With the variable unset FUNC_SERVICE throws; once it is set, its socket path becomes
        // ServerAddress.
        Assert.ThrowsAny<Exception>(() => new Connection(ConfigMode.FUNC_SERVICE));
        Environment.SetEnvironmentVariable("dramezo_proxysocket", "/tmp/proxy.sock");
        Assert.Equal("/tmp/proxy.sock", new Connection(ConfigMode.FUNC_SERVICE).ServerAddress);
        Clean();
    }
}
