namespace Cyredor.Compute.Models;
using System;

/// <summary>
/// Liberary Version Publishing Status Definition
/// </summary>
[Serializable]
public class LibraryVersionPublishingStatus
{
    /// <summary>
    /// Primary key for library version publishing status
    /// </summary>
    public int LibraryVersionPublishingStatusId { get; set; }

    /// <summary>
    /// Status of the library version's publish state on the server
    /// </summary>
    public string Status { get; set; }
}
