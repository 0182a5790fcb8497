using Cyredor.Compute.Models;

namespace Cyredor.Compute.DesktopUtils.Interfaces;

public interface IFileService
{
    string ReadAllText(string path);
    void WriteAllText(string path, string contents);
}

public interface ISettingsPathProvider
{
    /// <summary>
    /// The per-user services file, LocalApplicationData/Cyredor/Compute/excel.txt.
    /// </summary>
    string GetSettingsPath();
}

public interface IComputeApiClient
{
    Task<List<Library>> GetLatestLibrariesAsync();
    Task<LibraryVersion> GetLibraryVersionByVersionStringAsync(int libraryId, string versionString);
    Task<LibraryVersion> GetOrUpdateLibraryVersionAsync(int libraryVersionId);
}
