/*
 * Stores local settings as JSON in a fixed folder under the user's local application data, and
 * caches the parsed object after the first read. Reading creates the folder. When the file is
 * missing or parses to null, it writes a fresh default object. Each property set reads the cached
 * object, changes it, and writes the whole file back.
 */
using Newtonsoft.Json;
using System.IO.Abstractions;
using DrameZoLocal = Cyredor.Compute.Local.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public class ComputeLocalConfig : IComputeLocalConfig
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Cached config. Once it is set, Read returns it without touching the file again.
        /// </summary>
        private DrameZoLocal.DrameZoLocalConfig _fileData;

        private readonly string _installationDirectory = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "Local");
        private readonly string _configFileName = "DrameZoLocal_Config.json";

        public ComputeLocalConfig(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public bool HasDeletedOldLibraryVersions
        {
            get
            {
                var currentData = Read();

                return currentData.DeletedOldLibraryVersions;
            }
            set
            {
                var currentData = Read();
                currentData.DeletedOldLibraryVersions = value;
                Write(currentData);
            }
        }

        private DrameZoLocal.DrameZoLocalConfig Read()
        {
            if(_fileData is not null)
            {
                return _fileData;
            }

            // initialise directory
            Directory.CreateDirectory(_installationDirectory);
            var filePath = _fileSystem.Path.Combine(_installationDirectory!, _configFileName);
            if (_fileSystem.File.Exists(filePath))
            {
                var fileContent = _fileSystem.File.ReadAllText(filePath);

                _fileData = JsonConvert.DeserializeObject<DrameZoLocal.DrameZoLocalConfig>(fileContent);
            }

            // Covers both a missing file and JSON text such as "null" that deserializes to null.
            if(_fileData is null)
            {
                _fileData = new DrameZoLocal.DrameZoLocalConfig();
                Write(_fileData);
            }

            return _fileData;
        }

        private void Write(DrameZoLocal.DrameZoLocalConfig data)
        {
            // The cache is updated before writing, so it already holds the new data even if
            // WriteAllText throws.
            _fileData = data;

            var filePath = _fileSystem.Path.Combine(_installationDirectory!, _configFileName);
            _fileSystem.File.WriteAllText(filePath, JsonConvert.SerializeObject(data));
        }
    }
}
