namespace Cyredor.Compute.Models;
/// <summary>
/// Control characters are used as separators because they are unlikely to appear in user text.
/// </summary>
internal class Constants
{
    /// <summary>
    /// ASCII record separator character
    /// </summary>
    internal const string RS = "\u001E";

    /// <summary>
    /// ASCII field separator character
    /// </summary>
    internal const string FS = "\u001F";
}
