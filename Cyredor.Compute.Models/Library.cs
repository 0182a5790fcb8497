namespace Cyredor.Compute.Models;

using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

/// <summary>
/// Represents a library in the database, which has many LibraryVersions
/// </summary>
[Serializable]
public class Library
{
    /// <summary>
    /// The Primary Key for the database
    /// </summary>
    public int LibraryId { get; set; }

    /// <summary>
    /// Name of library
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Slug for namespace
    /// </summary>
    [Required]
    public string Slug { get; set; }

    /// <summary>
    /// Repository path of library
    /// </summary>
    public string Repository { get; set; } = "";

    /// <summary>
    /// Provider of the library's environment
    /// </summary>
    public string Provider { get; set; } = "netframework";

    /// <summary>
    /// Name of .NET Code Assembly
    /// </summary>
    [Required]
    public string Assembly { get; set; }

    /// <summary>
    /// Visibility setting for library, public/private
    /// </summary>
    public string Visibility { get; set; } = "public";

    /// <summary>
    /// Foreign key that represents a user in the database
    /// </summary>
    [Required]
    public int UserId { get; set; }

    /// <summary>
    /// Entity for user database object
    /// </summary>
    public User User { get; set; }

    /// <summary>
    /// Entity for versions of the library
    /// </summary>
    public List<LibraryVersion> LibraryVersions { get; set; } = new List<LibraryVersion>();
}
