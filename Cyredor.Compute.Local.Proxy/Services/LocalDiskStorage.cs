using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;
using System.IO.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;


namespace Cyredor.Compute.Local.Proxy.Services
{
    public class LocalDiskStorage : ILocalDiskStorage
    {
        private readonly ComputeLocalContext _context;
        private readonly IComputeLocalConfig _computeLocalConfig;
        /// <summary>
        /// Log category is LibraryUsageService, not this class.
        /// </summary>
        private readonly ILogger<LibraryUsageService> _logger;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Fixed once at construction, so a long-lived instance has a threshold that moves further
        /// from now.
        /// </summary>
        private readonly DateTime _thresholdDate = DateTime.Now.AddDays(-90);
        private readonly string _installationDirectory = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "Local");
        private readonly string _configFileName = "DrameZoLocal_Config.json";

        public LocalDiskStorage(ComputeLocalContext context, ILogger<LibraryUsageService> logger, IFileSystem fileSystem, IComputeLocalConfig computeLocalConfig)
        {
            _context = context;
            _logger = logger;
            _fileSystem = fileSystem;
            _computeLocalConfig = computeLocalConfig;
        }

        public async Task DeleteOldLibraryVersionsAsync()
        {
            // Runs once per install; the config flag stops it on later starts.
            if (_context == null || _context.Libraries == null || _context.LibraryVersions == null || _computeLocalConfig.HasDeletedOldLibraryVersions)
                return;            

            // Remove the code directory from the system
            var libraryVersionDb = _context.LibraryVersions.Select(x => string.Format("{0}-{1}", x.ServerId, x.LibraryVersionId)).Distinct().ToList();
            DeleteFolders(libraryVersionDb, _context);

            // remove library versions and library in the local database
            _context.LibraryVersions.RemoveRange(_context.LibraryVersions);
            _context.Libraries.RemoveRange(_context.Libraries);

            // This should run only once and store the value on local file so that it doesn't run every time the app is restarted
            _computeLocalConfig.HasDeletedOldLibraryVersions = true;
            // The flag is set before the save, so if the save throws the config may say done when
            // the rows still exist.
            await _context.SaveChangesAsync();
        }

        public async Task DeleteUnUsedLibraryUsageAsync()
        {
            if (_context == null || _context.LocalLibraryUsage == null)
                return;

            // Get all the calc ids that are not recently used
            var calcIds = GetCalcIdsThatAreNotRecentlyUsed(_context);

            // Get library version folder names that matches the calc ids
            var folderNames = GetLibraryFolderNamesFromCalcId(calcIds, _context);

            try
            {
                // Remove librrary folder and associated libraryversion row from the db
                DeleteFolders(folderNames, _context);
                // Remove redunant library usages from db
                DeleteOutdatedLibraryUsages(_context);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error deleting directory " + ex.Message);
            }
            await _context.SaveChangesAsync();

        }

        private List<int> GetCalcIdsThatAreNotRecentlyUsed(ComputeLocalContext context)
        {         
            // A calc qualifies only when all its usages are older than 90 days and already sent;
            // any recent or unsent use keeps it.
            var calcIds = context.LocalLibraryUsage.GroupBy(x => x.CalcId)
                .Where(group => group.All(x => x.DateUsed < _thresholdDate && x.Transmitted == true))
                .Select(group => group.Key).ToList();
            return calcIds;
        }

        private List<string> GetLibraryFolderNamesFromCalcId(List<int> calcIds, ComputeLocalContext context)
        {
            var folderNames = context.Calcs.Where(x => calcIds.Contains(x.CalcId)).Select(x => string.Format("{0}-{1}", x.ServerId, x.LibraryVersionId)).Distinct().ToList();
            return folderNames;
        }

        private void DeleteFolders(List<string> folderNames, ComputeLocalContext context)
        {
            // Iterate through each folder name and delete the associated directory
            foreach (var folderName in folderNames)
            {
                // Combine the directory path with the folder name
                var directoryPath = _fileSystem.Path.Combine(_installationDirectory, folderName);

                // Check if the folder exists before attempting to delete it
                if (!_fileSystem.Directory.Exists(directoryPath)) continue;

                try
                {
                    // Delete the directory
                    _fileSystem.Directory.Delete(directoryPath, true);
                    // Checks the real disk, not the IFileSystem, so tests against a mock file
                    // system see the real state here.
                    if (Directory.Exists(directoryPath))
                    {
                        _logger.LogError("Failed to delete directory: " + directoryPath);
                    }

                    // remove the library version from the local db
                    DeleteLibaryVersionAndLibraryUsageFromLocalDB(folderName, context);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Error deleting directory {directoryPath}: {ex.Message}");
                }
            }

        }

        private void DeleteLibaryVersionAndLibraryUsageFromLocalDB(string folderName, ComputeLocalContext context)
        {
            // Split the directory name to extract server ID and library version ID
            var parts = folderName.Split('-');
            // Names that are not two integers joined by a hyphen leave the database untouched.
            if (parts.Length == 2 && int.TryParse(parts[0], out int serverId) && int.TryParse(parts[1], out int libraryVersionId))
            {
                var libraryVersion = context.LibraryVersions?.FirstOrDefault(x => x.ServerId == serverId && x.LibraryVersionId == libraryVersionId);
                if (libraryVersion != null)
                {
                    context.LibraryVersions.Remove(libraryVersion);
                }
            }
        }

        private void DeleteOutdatedLibraryUsages(ComputeLocalContext context)
        {
            var libraryUsages = context.LocalLibraryUsage.Where(x => x.DateUsed < _thresholdDate && x.Transmitted == true).ToList();
            context.LocalLibraryUsage.RemoveRange(libraryUsages);
        }
    }

}
