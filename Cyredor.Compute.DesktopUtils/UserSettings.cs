using Cyredor.Compute.Connect;

namespace Cyredor.Compute.DesktopUtils;

/// <summary>
/// Per-user settings: environment variables, read as Connect reads its own.
/// </summary>
public static class UserSettings
{
    /// <summary>
    /// The value of the key, or an empty string when it is not set.
    /// </summary>
    public static string Get(string key) => AcquireToken.ReadEnvironmentVariable(key) ?? string.Empty;
}
