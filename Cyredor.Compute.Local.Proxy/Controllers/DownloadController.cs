/*
 * Queues library downloads and removes library versions that are installed locally for a remote
 * server. A POST adds a calculation id and a server address to the shared download queue, then
 * signals the downloader's wait handle. The address comes from the "dramezo-server" header or the
 * configured default. A DELETE removes one library version, or every one, by deleting its database
 * rows and its folder under local application data. Any running process for that version is
 * stopped first. Rows are keyed by both version id and server id.
 */
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace Cyredor.Compute.Local.Proxy.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class DownloadController : Controller
    {
        private readonly ComputeLocalContext _context;
        private readonly IProcessManager _processManager;
        private readonly IDownloader _downloader;
        private readonly IDownloadQueue _downloadQueue;

        public DownloadController(
            ComputeLocalContext context,
            IProcessManager processManager,
            IDownloader downloader,
            IDownloadQueue downloadQueue
          )
        {
            _context = context;
            _processManager = processManager;
            _downloader = downloader;
            _downloadQueue = downloadQueue;
        }

        [HttpPost]
        public async Task<bool> DownloadLib(int calcId)
        {
            //Check header for server details.
            string serverAddress = (string)Request.Headers["dramezo-server"];

            // An empty or missing header falls back to the default remote server, so every queued
            // entry carries an address.
            if (serverAddress == "" || serverAddress == null)
            {
                serverAddress = Connect.Config.DefaultRemoteServer;
            }

            _downloadQueue.Add(calcId, serverAddress);
            // Setting the handle after the entry is added tells the downloader that work is
            // waiting; the request returns true without waiting for the download.
            _downloader.EWH.Set();

            return true;
        }

        [HttpDelete]
        public async Task<bool> DeleteAll()
        {
            // The rows are read into a list first, so the loop runs over memory while each
            // DeleteSingle call removes and saves rows.
            var lvs = _context.LibraryVersions.ToList();

            foreach (var lv in lvs)
            {
                await DeleteSingle(lv.LibraryVersionId, lv.ServerId);
            }

            _context.SaveChanges();
            return true;
        }

        [HttpDelete("{libraryVersionId}")]
        public async Task<bool> DeleteSingle(int libraryVersionId, int serverId)
        {
            // First throws when no row matches both ids, so an unknown pair fails the request
            // instead of returning false.
            var libraryVersion = _context.LibraryVersions.Where(x => x.LibraryVersionId == libraryVersionId && x.ServerId == serverId).First();

            // The metadata removal and the folder deletion run as two tasks, and both must finish
            // before the removals are saved.
            var updateTask = Task.Run(() =>
            {
                DeleteMetadata(libraryVersion, serverId);
            });
            var deleteFolderTask = Task.Run(() =>
            {
                DeleteFolder(libraryVersionId, libraryVersion.ServerId);
            });
            await Task.WhenAll(updateTask, deleteFolderTask);
            _context.SaveChanges();

            return true;
        }

        private void DeleteMetadata(LibraryVersion libraryVersion, int serverId)
        {
            var localLibraryVersionsSub = _context.LibraryVersions.Where(x => x.LibraryId == libraryVersion.LibraryId && x.ServerId == serverId).ToArray();
            // This is true when the version being deleted is the only one of its library for this
            // server, and then the parent Library row is removed too. For example, if library 2
            // has only version 4, deleting version 4 also deletes library 2. If it has versions 4
            // and 5, library 2 stays.
            var hasMultipleVersionsRemote = localLibraryVersionsSub.Length == 1;
            Library? libraryRemove = null;
            if (hasMultipleVersionsRemote)
            {
                libraryRemove = _context.Libraries.Where(x => x.LibraryId == libraryVersion.LibraryId && x.ServerId == serverId).First();
            }

            List<LocalLibraryVersion> localLibraryVersions = new List<LocalLibraryVersion>();
            List<Calc> calcs = _context.Calcs.Include(c => c.Inputs).Where(x => x.LibraryVersionId == libraryVersion.LibraryVersionId && x.ServerId == serverId).ToList();
            List<Input> inputs = new List<Input>();
            foreach (var c in calcs)
            {
                inputs.AddRange(c.Inputs);
            }

            var localLVs = _context.LocalLibraryVersions.Where(x => x.LibraryVersionId == libraryVersion.LibraryVersionId && x.ServerId == serverId).ToList();
            localLibraryVersions.AddRange(localLVs);

            // These calls only mark rows for removal; nothing is written until the caller's
            // SaveChanges.
            _context.Calcs.RemoveRange(calcs);
            _context.Inputs.RemoveRange(inputs);
            _context.LocalLibraryVersions.RemoveRange(localLibraryVersions);
            _context.LibraryVersions.Remove(libraryVersion);
            if (libraryRemove != null)
            {
                _context.Libraries.Remove(libraryRemove);
            }
        }

        private void DeleteFolder(int libraryVersionId, int serverId)
        {
            if (_processManager.CheckProcessRunning(libraryVersionId, serverId))
            {
                _processManager.KillOne(libraryVersionId, serverId);
            }

            // The folder name is the server id followed by the version id, so server 3 and version
            // 12 give "3-12" under LocalApplicationData/Cyredor/Compute/Local.
            string directory = $"{serverId}-{libraryVersionId}";

            string path = Path.Join(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Cyredor",
                "Compute",
                "Local",
                directory);

            // A missing folder is skipped, and the recursive delete removes everything inside an
            // existing one.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
