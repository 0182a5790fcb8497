using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils.Interfaces;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.DesktopUtils.Services;

public class FileService : IFileService
{
    public string ReadAllText(string path) => File.ReadAllText(path);

    public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
}

public class SettingsPathProvider : ISettingsPathProvider
{
    public string GetSettingsPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "excel.txt");
}

/// <summary>
/// The compute API through Connect, on the shared connection.
/// </summary>
public class ComputeApiClient : IComputeApiClient
{
    public Task<List<Library>> GetLatestLibrariesAsync() => Cached.GetLatestLibrariesAsync(Client.Connection);

    public Task<LibraryVersion> GetLibraryVersionByVersionStringAsync(int libraryId, string versionString) =>
        Call.GetLibraryVersionByVersionStringAsync(Client.Connection, libraryId, versionString);

    public Task<LibraryVersion> GetOrUpdateLibraryVersionAsync(int libraryVersionId) => Cached.GetOrUpdateLibraryVersionAsync(Client.Connection, libraryVersionId);
}

/// <summary>
/// The libraries a library picker offers.
/// </summary>
public interface ILibraryService
{
    Task<IEnumerable<Library>> GetServices();
}

/// <summary>
/// Offers all the latest libraries.
/// </summary>
public class DrameZoLibraryService : ILibraryService
{
    public async Task<IEnumerable<Library>> GetServices() => await Cached.GetLatestLibrariesAsync(Client.Connection);
}
