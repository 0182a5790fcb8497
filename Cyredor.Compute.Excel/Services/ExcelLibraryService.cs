/*
 * Supplies the libraries whose ids match an enabled service, fetching the latest list once in the
 * constructor and handing that result back from GetServices.
 */
using Cyredor.Compute.Connect;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cyredor.Compute.Models;
using Cyredor.Compute.DesktopUtils.Services;
using Cyredor.Compute.DesktopUtils;
using System.Linq;

namespace Cyredor.Compute.Excel.Services
{
    public class ExcelLibraryService : ILibraryService
    {
        IEnumerable<Library> _libraries;

        IEnumerable<Service> _enabledServices;
        public ExcelLibraryService(IEnumerable<Service> services)
        {
            _enabledServices = services.Where(s => s.Enabled);
            LoadServices();
        }

        public Task<IEnumerable<Cyredor.Compute.Models.Library>> GetServices()
        {
            return Task.FromResult(_libraries);
        }

        private void LoadServices()
        {
            // Blocks on the asynchronous fetch with .Result, so construction waits for the
            // connection to answer.
            var libraries = Cached.GetLatestLibrariesAsync(Client.Connection, 48).Result;
            _libraries = libraries.Where(lib => _enabledServices.Any(serv => serv.LibraryId == lib.LibraryId)); 
        }
    }
}
