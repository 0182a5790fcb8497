namespace Cyredor.Compute.Models;
using System;

/// <summary>
/// Table of statuses for versions
/// </summary>
[Serializable]
public class LibraryStatus
{
    /// <summary>
    /// Primary key of LibraryVersion entries in the DB
    /// </summary>
    public int LibraryStatusId { get; set; }

    /// <summary>
    /// Name of the Library Status, one of following : Started, InProgress, Failed, Published, Deleted
    /// </summary>
    public string Status { get; set; }
}
