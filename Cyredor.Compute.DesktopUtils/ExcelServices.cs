/*
 * Keeps a list of Service settings as JSON in a file whose path comes from the settings provider,
 * and resolves each service's library version through the compute API client.
 * RefreshLibraryVersion takes the id-keyed lookup built by GetLibrariesAsDictionary and may
 * rewrite a service's UserVersion, which SetServices can then save.
 */
using Cyredor.Compute.DesktopUtils.Interfaces;
using Cyredor.Compute.DesktopUtils.Services;
using Cyredor.Compute.Models;
using Newtonsoft.Json;

namespace Cyredor.Compute.DesktopUtils;

public class Service
{
    public string Name { get; set; }
    public string LatestVersion { get; set; }
    public string UserVersion { get; set; }
    public int LibraryId { get; set; }
    public bool Enabled { get; set; }
}

public class ExcelServices
{
    private readonly IFileService _fileService;
    private readonly ISettingsPathProvider _settingsPathProvider;
    private readonly IComputeApiClient _apiClient;

    /// <summary>
    /// Constructor with dependency injection for testability
    /// </summary>
    public ExcelServices(IFileService fileService, ISettingsPathProvider settingsPathProvider, IComputeApiClient apiClient)
    {
        _fileService = fileService;
        _settingsPathProvider = settingsPathProvider;
        _apiClient = apiClient;
    }

    /// <summary>
    /// Parameterless constructor for backward compatibility
    /// </summary>
    public ExcelServices() : this(new FileService(), new SettingsPathProvider(), new ComputeApiClient())
    {
    }

    /// <summary>
    /// Any failure, such as a missing file or malformed JSON, yields an empty list instead of an
    /// exception, and so does a JSON null.
    /// </summary>
    public List<Service> GetServices()
    {
        List<Service> services = new List<Service>();
        try
        {
            var path = _settingsPathProvider.GetSettingsPath();
            var json = _fileService.ReadAllText(path);
            var outputList = JsonConvert.DeserializeObject<List<Service>>(json);
            if (outputList != null)
            {
                return outputList;
            }

            return services;
        }
        catch (Exception ex)
        {
            return services;
        }
    }

    /// <summary>
    /// Overwrites the whole file with the given list; write errors reach the caller.
    /// </summary>
    public void SetServices(List<Service> services)
    {
        string settingsPath = _settingsPathProvider.GetSettingsPath();
        var json = JsonConvert.SerializeObject(services);
        _fileService.WriteAllText(settingsPath, json);
    }

    public async Task<Dictionary<int, Library>> GetLibrariesAsDictionary()
    {
        var libraries = await _apiClient.GetLatestLibrariesAsync();
        var dict = new Dictionary<int, Library>();
        foreach (var library in libraries)
        {
            // If a LibraryId repeats, the last library seen is kept.
            dict[library.LibraryId] = library;
        }

        return dict;
    }

    public async Task<LibraryVersion?> RefreshLibraryVersion(Service service, Dictionary<int, Library> libraryIdToLibrary)
    {
        LibraryVersion? libVer = null;
        // A null version, or one starting with latest in any case, skips the pinned lookup. The
        // check runs before Trim, so " 1.2 " is looked up as "1.2", while " latest" gets past this
        // check and is looked up as "latest".
        if (service.UserVersion != null && !service.UserVersion.ToLower().StartsWith("latest"))
        {
            try
            {
                var libVerObject = await _apiClient.GetLibraryVersionByVersionStringAsync(service.LibraryId, service.UserVersion.ToLower().Trim());
                if (libVerObject != null)
                {
                    libVer = await _apiClient.GetOrUpdateLibraryVersionAsync(libVerObject.LibraryVersionId);
                }
            }
            catch
            {
            }
        }

        // Reached when nothing was pinned, or when the pinned lookup found nothing or threw. The
        // first entry of the library's LibraryVersions is then used and the passed service is
        // switched to latest; null is returned when the library is absent or has no versions.
        if (libVer == null)
        {
            if (!libraryIdToLibrary.TryGetValue(service.LibraryId, out Library library) || library?.LibraryVersions == null || library.LibraryVersions.Count == 0)
            {
                return null;
            }

            libVer = await _apiClient.GetOrUpdateLibraryVersionAsync(library.LibraryVersions[0].LibraryVersionId);
            service.UserVersion = "latest";
        }

        return libVer;
    }
}
