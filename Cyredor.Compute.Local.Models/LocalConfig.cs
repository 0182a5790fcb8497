/*
 * Generic name/value settings table with one row per parameter, keyed by ParameterId, and values
 * held as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyredor.Compute.Local.Models
{
	[Table("LocalConfig")]
	public class LocalConfig
	{
		[Key]
		[Required]
		public int ParameterId { get; set; }
		public string ParameterName { get; set; }
		public string ParameterValue { get; set; }
	}
}
