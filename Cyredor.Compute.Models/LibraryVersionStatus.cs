namespace Cyredor.Compute.Models;
/// <summary>
/// Library status, public, labs, background, end of life
/// </summary>
public class LibraryVersionStatus
{
    /// <summary>
    /// Primary key of LibraryVersionStatus
    /// </summary>
    public int LibraryVersionStatusId { get; set; }

    /// <summary>
    /// Status value of public, labs, background, end of life
    /// </summary>
    public string Status { get; set; }
}
