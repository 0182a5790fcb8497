/*
 * Holds one row per known server. ServerId is database-generated and ServerUrl is unique, and
 * ComputeLocalContext seeds two rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("RemoteServers")]
	public class RemoteServer
	{
		[Key]
		[Required]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int ServerId { get; set; }
		public string? ServerUrl { get; set; }
	}
}
