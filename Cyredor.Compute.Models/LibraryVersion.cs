namespace Cyredor.Compute.Models;

using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Represents a version of a given library, which has many Calcs
/// </summary>
[Serializable]
public class LibraryVersion
{
    /// <summary>
    /// Primary key of LibraryVersion entries in the DB
    /// </summary>
    public int LibraryVersionId { get; set; }

    /// <summary>
    /// Major Version number
    /// </summary>
    [Required]
    public int Major { get; set; }

    /// <summary>
    /// Minor Version number
    /// </summary>
    [Required]
    public int Minor { get; set; }

    /// <summary>
    /// Build number (old terminology)
    /// </summary>
    [Required]
    public int Patch { get; set; }

    /// <summary>
    /// Version string, respecting semver, e.g. 1.0.0-beta.1
    /// </summary>
    [Required]
    public string Version { get; set; }

    /// <summary>
    /// String that represents the version prerelease part, e.g. beta.1
    /// </summary>
    [Required]
    public string Suffix { get; set; } = "";

    /// <summary>
    /// Indicates whether this LibraryVersion is a pre-release version, based in the version string
    /// </summary>
    public bool IsPrerelease { get; set; }

    /// <summary>
    /// Changelog Description 
    /// </summary>
    public string Description { get; set; } = "";

    /// <summary>
    /// Date that it was created
    /// </summary>
    public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// The "invoke method" or Url where calculation endpoint is located
    /// </summary>
    public string InvokeUrl { get; set; }

    /// <summary>
    /// Local path or url for published LibraryVersion
    /// </summary>
    public string PublishLocation { get; set; }

    /// <summary>
    /// Local status for server of library version, not the publishing status 
    /// </summary>
    public int? LocalStatus { get; set; } = 0;

    /// <summary>
    /// Azure function container name
    /// </summary>
    public string ContainerName { get; set; }

    /// <summary>
    /// Operating system of publish, Windows or Linux
    /// </summary>
    public string OS { get; set; }

    /// <summary>
    /// Foreign key relation to user entry in DB that created library version
    /// </summary>
    [Required]
    public int UserId { get; set; }

    /// <summary>
    /// Foreign key relation to LibraryId entry in DB
    /// </summary>
    [Required]
    public int LibraryId { get; set; }

    /// <summary>
    /// LibraryVersion's library (includes repository and other library information)
    /// </summary>
    public Library Library { get; set; }

    /// <summary>
    /// Foreign key relation to library status definition that shows if library version is InProgress, Failed, or Published
    /// </summary>
    [Required]
    public int LibraryStatusId { get; set; }

    /// <summary>
    /// Foreign key relation to LibraryVersionPublishingStatusId, a deprectiosn field
    /// </summary>
    public int? LibraryVersionPublishingStatusId { get; set; }

    /// <summary>
    /// LibraryVersion's publishing status, a deprection field
    /// </summary>
    public LibraryVersionPublishingStatus LibraryVersionPublishingStatus { get; set; }

    /// <summary>
    /// Foreign key relation to LibraryVersionStatusId, defines library status of Labs, Public, Background, and End of life
    /// </summary>
    public int? LibraryVersionStatusId { get; set; }

    /// <summary>
    /// LibraryVersion's is the library in labs, public, background or end of life
    /// </summary>
    public LibraryVersionStatus LibraryVersionStatus { get; set; }

    /// <summary>
    /// The .NET Framework that the library version was built against
    /// </summary>
    [StringLength(150)]
    public string Framework { get; set; }

    /// <summary>
    /// List of calcs that a library provides. This provides a relation in the DB that enables the Compute API to understand what calcs belong to which library versions
    /// </summary>
    public List<Calc> Calcs { get; set; } = new List<Calc>();

    /// <summary>
    /// Default constructor for libary version
    /// </summary>
    public LibraryVersion()
    {
    }

    /// <summary>
    /// Constructor for creating a LibraryVersion outside the database
    /// </summary>
    /// <param name="major">Major Version number</param>
    /// <param name="minor">Minor Version number</param>
    /// <param name="patch">Build number (old terminology)</param>
    /// <param name="suffix">String that represents the version prerelease part, e.g. beta.1</param>
    /// <param name="description">Changelog Description</param>
    /// <param name="userId">Foreign key relation to user entry in DB that created library version</param>
    /// <param name="publishLocation">Local path or url for published LibraryVersion</param>
    [JsonConstructor]
    public LibraryVersion(int major, int minor, int patch, string suffix, string description, int userId, string publishLocation)
    {
        // This constructor is also used by Json.NET, so JSON property names must match these
        // parameter names.
        Major = major;
        Minor = minor;
        Patch = patch;
        Suffix = suffix;
        // The suffix is appended after a dash, e.g. (1,2,3,"beta.1") gives "1.2.3-beta.1", while
        // an empty suffix gives "1.2.3".
        Version = new Version(major, minor, patch).ToString() + (String.IsNullOrEmpty(suffix) ? "" : "-" + suffix);
        IsPrerelease = !String.IsNullOrEmpty(Suffix);
        Description = description;
        UserId = userId;
        PublishLocation = publishLocation;
    }

    /// <summary>
    /// Constructor for creating a LibraryVersion outside the database using a version string
    /// </summary>
    /// <param name="version">Version string, respecting semver e.g. 1.0.0-beta.1</param>
    /// <param name="description">Changelog Description</param>
    /// <param name="userId">Foreign key relation to user entry in DB that created library version</param>
    /// <param name="publishLocation">Local path or url for published LibraryVersion</param>
    public LibraryVersion(string version, string description, int userId, string publishLocation)
    {
        // Only the first dash separates the suffix; for "1.0.0-beta-2" the Suffix is "beta-2".
        var versionParts = version.Split('-', 2);
        // System.Version needs two to four numeric parts; a bad base part throws here.
        var versionBaseParts = new System.Version(versionParts[0]);
        Major = versionBaseParts.Major;
        Minor = versionBaseParts.Minor;
        // For a two-part version such as "1.2", Build is -1, and Patch becomes 0.
        Patch = Math.Max(versionBaseParts.Build, 0);
        // Version keeps the input as given, so it may differ from the string the numeric
        // constructor would build from the same parts.
        Version = version;
        Suffix = versionParts.Length > 1 ? versionParts[1] : "";
        IsPrerelease = !String.IsNullOrEmpty(Suffix);
        Description = description;
        UserId = userId;
        PublishLocation = publishLocation;
    }
}
