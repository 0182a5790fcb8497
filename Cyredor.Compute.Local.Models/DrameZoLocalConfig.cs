/*
 * Holds one flag recording whether old library versions were deleted.
 */
namespace Cyredor.Compute.Local.Models
{
	public class DrameZoLocalConfig
	{
		public bool DeletedOldLibraryVersions { get; set; }
	}
}
