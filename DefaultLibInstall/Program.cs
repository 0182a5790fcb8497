/*
 * Registers each listed library in a JSON list kept in excel.txt under the local application data
 * Cyredor/Compute folder, then warms that library up when a local proxy looks installed and
 * running. Main first waits on a named startup semaphore, where one exists, then builds one shared
 * Connection and runs Install for every id concurrently. Install fetches the library and its
 * versions, adds or re-enables the library's entry in the list file, and finally checks the proxy
 * folder and the process list before calling the warmup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Models;
using System.Text.Json;
using Newtonsoft.Json;
using System.Threading;

namespace DefaultLibInstall
{
    class Program
    {
        
        static void Main(string[] args)
        {
            // Initial count 0 means this process cannot acquire the semaphore unless another
            // process releases it first.
            // Named semaphores exist only on Windows; elsewhere the install goes on without the wait.
            using var semaphore = OperatingSystem.IsWindows() ? new Semaphore (0, 1, "DRAMEZO_PROXY_STARTUP_SEMAPHORE" ) : null;
            // When the wait times out after 10000 ms, Main returns without installing anything.
            if (semaphore == null || semaphore.WaitOne (10000))
            {
                List<int> libIds = new List<int>() { 14 };

                var connection = new Connection();

                // Wait blocks Main until every install task finishes; an exception from any task
                // comes out wrapped in an AggregateException.
                Task.WhenAll(libIds.Select(l => Install(l, connection)).ToArray()).Wait();
            }
        }

        /// <summary>
        /// Returns true whenever it completes; failures surface as exceptions instead.
        /// </summary>
        static async Task<bool> Install(int libId, Connection connection)
        {
            string installLocation = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute");
            List<LibraryVersion> libs = await Call.GetLibrariesVersionsAsync(connection, libId);
            // Null when no versions come back; the library is then still registered with no
            // LatestVersion, but the warmup is skipped.
            LibraryVersion? version = libs.FirstOrDefault();
            Library l = await Call.GetLibraryAsync(connection, libId);

            //write installs to local excel file
            List<Service> excelContents = new List<Service>();
            string excelLocation = Path.Combine(installLocation, "excel.txt");
            if (File.Exists(excelLocation))
            {
                // A stored JSON array of Service entries replaces the empty list; without the
                // file, the list starts empty.
                excelContents = JsonConvert.DeserializeObject<List<Service>>(File.ReadAllText(excelLocation));
            }
            if (!excelContents.Any(s => s.LibraryId == libId)) //need to install
            {
                // A new entry starts enabled, with UserVersion "latest" and LatestVersion taken
                // from the first returned version.
                excelContents.Add(new Service { Name = l.Name, LatestVersion = version?.Version, UserVersion = "latest", LibraryId = libId, Enabled = true });
                File.WriteAllText(excelLocation, JsonConvert.SerializeObject(excelContents));
            }
            else
            {
                var contentLib = excelContents.Find(s => s.LibraryId == libId);
                // Enabled entries are left as they are, so their stored versions are not
                // refreshed.
                if (!contentLib.Enabled)//need to reinstall
                {
                    // Removing and re-adding moves the entry to the end of the list before the
                    // whole list is rewritten.
                    excelContents.Remove(contentLib);
                    contentLib.LatestVersion = version?.Version;
                    contentLib.UserVersion = "latest";
                    contentLib.Enabled = true;
                    excelContents.Add(contentLib);
                    File.WriteAllText(excelLocation, JsonConvert.SerializeObject(excelContents));
                }
            }

            string proxyLocation = Path.Combine(installLocation, "Local", "Proxy");
            DirectoryInfo d = new DirectoryInfo(proxyLocation);

            // warm up the library only when the local proxy is installed and running
            if (version != null && d.Exists && d.GetFiles("*").Length != 0 && IsProcessRunning("cyredor.compute.local.proxy"))
            {
                // Warmup uses the id of the first returned version, not the library id.
                await Call.WarmupByLibraryVersion(connection, version.LibraryVersionId);
            }
            return true;
        }

        static bool IsProcessRunning(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                // This is a substring test on the lowercased process name, so a process named
                // "Cyredor.Compute.Local.Proxy" matches; the name argument must itself be
                // lowercase to match anything.
                if (clsProcess.ProcessName.ToLowerInvariant().Contains(name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
