/*
 * Single non-printing characters used as record and field delimiters in stored strings.
 */
namespace Cyredor.Compute.Local.Models
{
	internal class Constants
	{
		internal const string RS = "\u001e";
		internal const string FS = "\u001f";
	}
}
