/*
 * Local copy of a library version, keyed on LibraryVersionId and ServerId and linked to its
 * Library through the same ServerId. The constructor copies the remote version, takes LibraryId
 * from the given local Library rather than from the remote record, and attaches the server.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("LibraryVersions")]
	public class LibraryVersion
	{
		[Required]
		public int LibraryVersionId { get; set; }
		public DateTimeOffset Date { get; set; }
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Patch { get; set; }
		public string Version { get; set; }
		public string InvokeUrl { get; set; }
		public int LibraryId { get; set; }
		/// <summary>
		/// This composite foreign key shares this row's ServerId and matches Library's key.
		/// </summary>
		[ForeignKey("LibraryId,ServerId")]
		public Library Library { get; set; }
		public int LibraryStatusId { get; set; }
		public string Description { get; set; }
		public bool IsPrerelease { get; set; }
		public string Suffix { get; set; }
		public int UserId { get; set; }
		public int? LibraryVersionPublishingStatusId { get; set; }
		public int LibraryVersionStatusId { get; set; }
		public string Framework { get; set; }
		/// <summary>
		/// Defaults to 0 for rows created with the parameterless constructor. The mapping
		/// constructor overwrites it with the remote value, which may be null.
		/// </summary>
		public int? LocalStatus { get; set; } = 0;

		[Required]
		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }

		public LibraryVersion() { }

		public LibraryVersion(Compute.Models.LibraryVersion libraryVersion, Library library, RemoteServer remoteServer)
		{
			LibraryVersionId = libraryVersion.LibraryVersionId;
			Date = libraryVersion.Date;
			Major = libraryVersion.Major;
			Minor = libraryVersion.Minor;
			Patch = libraryVersion.Patch;
			Version = libraryVersion.Version;
			// A null remote InvokeUrl is stored as an empty string.
			InvokeUrl = libraryVersion.InvokeUrl ?? "";
			LibraryId = library.LibraryId;
			Library = library;
			LibraryStatusId = libraryVersion.LibraryStatusId;
			Description = libraryVersion.Description;
			IsPrerelease = libraryVersion.IsPrerelease;
			Suffix = libraryVersion.Suffix;
			UserId = libraryVersion.UserId;
			LibraryVersionPublishingStatusId = libraryVersion.LibraryVersionPublishingStatusId;
			LibraryVersionStatusId = libraryVersion.LibraryStatusId;
			Framework = libraryVersion.Framework;
			LocalStatus = libraryVersion.LocalStatus;
			ServerId = remoteServer.ServerId;
			RemoteServer = remoteServer;
		}
	}
}
