/*
 * Describes a library version on this machine, keyed by a string guid rather than the remote id,
 * with its install directory, status and invoke settings. It links to LibraryVersion through
 * LibraryVersionId plus ServerId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("LocalLibraryVersions")]
	public class LocalLibraryVersion
	{
		[Key]
		[Required]
		public string LibraryVersionGuid { get; set; }
		public int LibraryVersionId { get; set; }
		[ForeignKey("LibraryVersionId,ServerId")]
		public LibraryVersion LibraryVersion { get; set; }
		public string InvokeSocketFile { get; set; }
		public string InvokeProcessRoute { get; set; }
		public string InstallationDirectory { get; set; }
		public int InstallationStatus { get; set; }
		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }
	}
}
