/*
 * Keeps JSON files under Config paths as a disk cache for the library list and for each library
 * version, fetched through Call when missing or stale. Reads check CacheExistsAndFresh, refreshes
 * go through the Update methods and WriteCache, and any failure on the cached path falls back to a
 * direct Call request whose result is returned without being written.
 */
using Cyredor.Compute.Models;
using Newtonsoft.Json;

namespace Cyredor.Compute.Connect
{
    public static class Cached
    {
        public static async Task<List<Library>> GetLatestLibrariesAsync(Connection connection, int cacheHours = 48)
        {
            try
            {
                // Refreshes when the file is missing or its last write is cacheHours or more ago;
                // with 48, a file written 47.5 hours ago is reused.
                if (!CacheExistsAndFresh(Config.LatestLibraries, cacheHours))
                {
                    await UpdateLatestLibrariesAsync(connection);
                }

                return JsonConvert.DeserializeObject<List<Library>>(File.ReadAllText(Config.LatestLibraries));
            }
            catch
            {
                // This list comes straight from the server, so unlike the cached list it can
                // include libraries with no versions.
                return await Call.GetLibrariesAsync(connection);
            }
        }

        private static async Task<List<Library>> UpdateLatestLibrariesAsync(Connection connection)
        {
            var libs = await Call.GetLibrariesAsync(connection);
            var slimLibs = new List<Library>();
            foreach (Library l in libs)
            {
                if (l.LibraryVersions.Count > 0)
                {
                    slimLibs.Add(l);
                }
            }
            WriteCache(Config.LatestLibraries, JsonConvert.SerializeObject(slimLibs));
            return slimLibs;
        }

        public static async Task<LibraryVersion> GetOrUpdateLibraryVersionAsync(Connection connection, int libraryVersionId)
        {
            try
            {
                var cachePath = LibraryVersionCachePath(libraryVersionId);
                // int.MaxValue hours means a version file, once written, is never treated as
                // stale; only a missing file triggers a fetch.
                if (!CacheExistsAndFresh(cachePath, int.MaxValue))
                {
                    await UpdateLibraryVersionCacheAsync(connection, libraryVersionId);
                }

                return JsonConvert.DeserializeObject<LibraryVersion>(File.ReadAllText(cachePath));
            }
            catch
            {
                return await Call.GetLibraryVersionAsync(connection, libraryVersionId);
            }
        }

        public static async Task UpdateLatestLibrariesAndVersionsAsync(Connection connection)
        {
            var libraries = await UpdateLatestLibrariesAsync(connection);
            // Goes through GetOrUpdateLibraryVersionAsync, so only versions without a cache file
            // are fetched; existing version files are kept even though the library list itself is
            // rewritten.
            await UpdateMultipleLibraryVersionCacheAsync(connection, libraries);
        }

        private static async Task UpdateMultipleLibraryVersionCacheAsync(Connection connection, List<Library> libraries)
        {
            var taskList = new List<Task<LibraryVersion>>();
            foreach (Library lib in libraries)
            {
                foreach (LibraryVersion v in lib.LibraryVersions)
                {
                    taskList.Add(GetOrUpdateLibraryVersionAsync(connection, v.LibraryVersionId));
                }
            }
            // The fetches run concurrently; each one's catch answers a cache-path failure with a
            // direct call, so only a failing direct call faults WhenAll.
            await Task.WhenAll(taskList);
        }

        private static async Task<LibraryVersion> UpdateLibraryVersionCacheAsync(Connection connection, int libraryVersionId)
        {
            var libraryVersion = await Call.GetLibraryVersionAsync(connection, libraryVersionId);

            WriteCache(LibraryVersionCachePath(libraryVersionId), JsonConvert.SerializeObject(libraryVersion));
            return libraryVersion;
        }

        private static bool CacheExistsAndFresh(string cacheFilePath, double hours = 1)
        {
            if (File.Exists(cacheFilePath))
            {
                if (DateTime.Now.Subtract(File.GetLastWriteTime(cacheFilePath)).TotalHours < hours)
                {
                    return true;
                }
            }
            return false;
        }

        private static string LibraryVersionCachePath(int libraryVersion)
        {
            return Path.Combine(Config.CacheDir, $"libraryversion{libraryVersion}_cache.json");
        }

        private static void WriteCache(string path, string contents)
        {
            // Creates the cache directory on first write; an existing directory is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.WriteAllText(path, contents);
        }
    }
}
