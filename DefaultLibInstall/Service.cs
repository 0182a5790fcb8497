/*
 * One library entry as stored in the installer's JSON list; the installer re-enables entries whose
 * Enabled is false.
 */
using System.Text.Json.Serialization;

namespace DefaultLibInstall
{
    class Service
    {
        public string? Name { get; set; }

        public string? LatestVersion { get; set; }

        public string? UserVersion { get; set; }

        public int LibraryId { get; set; }

        public bool Enabled { get; set; }

    }
}
