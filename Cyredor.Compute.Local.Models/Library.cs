/*
 * Local copy of a library from a remote server, keyed together with ServerId so that libraries
 * with equal ids from different servers stay separate. The constructor copies the remote fields
 * and attaches the server.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("Libraries")]
	public class Library
	{
		/// <summary>
		/// Overridden by the composite key of LibraryId and ServerId set in ComputeLocalContext.
		/// </summary>
		[Key]
		[Required]
		public int LibraryId { get; set; }
		public string Name { get; set; }
		public string Slug { get; set; }
		public string Assembly { get; set; }
		public string Repository { get; set; }
		public string Provider { get; set; }
		public string Visibility { get; set; }
		public int UserId { get; set; }

		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }

		public Library() { }

		public Library(Compute.Models.Library remoteLibrary, RemoteServer remoteServer)
		{
			LibraryId = remoteLibrary.LibraryId;
			Name = remoteLibrary.Name;
			Slug = remoteLibrary.Slug;
			Assembly = remoteLibrary.Assembly;
			Repository = remoteLibrary.Repository;
			Provider = remoteLibrary.Provider;
			Visibility = remoteLibrary.Visibility;
			UserId = remoteLibrary.UserId;
			ServerId = remoteServer.ServerId;
			RemoteServer = remoteServer;
		}
	}
}
