/*
 * Rows are keyed on CalcId plus ServerUrl, so there is one queue entry per calc per server
 * address.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("DownloadQueue")]
	public class DownloadQueue
	{
		[Required]
		public int CalcId { get; set; }

		[Required]
		public string ServerUrl { get; set; }

		public long Time { get; set; }
	}
}
