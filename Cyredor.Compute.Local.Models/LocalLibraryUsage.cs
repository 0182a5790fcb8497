/*
 * Records one use of a library: when, by which user, for which job, client and calc, plus a
 * Transmitted flag. The library link uses the composite key of LibraryId plus ServerId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("LocalLibraryUsage")]
	public class LocalLibraryUsage
	{
		[Key]
		[Required]
		public int Id { get; set; }
		public DateTime DateUsed { get; set; }
		public string Username { get; set; }
		public string JobNumber { get; set; }
		public string ClientName { get; set; }
		public int CalcId { get; set; }
		public int LibraryId { get; set; }
		[ForeignKey("LibraryId,ServerId")]
		public Library Library { get; set; }
		public int ServerId { get; set; }
		[ForeignKey("ServerId")]
		public RemoteServer RemoteServer { get; set; }
		public bool Transmitted { get; set; }
	}
}
