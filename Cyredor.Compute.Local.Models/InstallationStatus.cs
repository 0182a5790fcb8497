namespace Cyredor.Compute.Local.Models
{
	/// <summary>
	/// The values of LocalLibraryVersion.InstallationStatus.
	/// </summary>
	public enum InstallationStatus
	{
		NotInstalled = 0,
		Installed = 1,
	}
}
