using System.Resources;

namespace Cyredor.Compute.DesktopUtils.Properties;

/// <summary>
/// The strings of Resources.resx.
/// </summary>
internal static class Resources
{
    private static readonly ResourceManager ResourceManager = new("Cyredor.Compute.DesktopUtils.Properties.Resources", typeof(Resources).Assembly);

    /// <summary>
    /// The HTML page that combined report bodies are put into, in place of ***HTML***.
    /// </summary>
    internal static string DrameZoTemplate => ResourceManager.GetString(nameof(DrameZoTemplate))!;
}
