using Newtonsoft.Json;

namespace Cyredor.Compute.DesktopUtils;

/// <summary>
/// Per-user settings, a JSON object of strings in LocalApplicationData/Cyredor/Compute/userSettings.json.
/// </summary>
public static class UserSettings
{
    public static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyredor", "Compute", "userSettings.json");

    /// <summary>
    /// The value of the key, or an empty string when the file or the key is missing.
    /// </summary>
    public static string Get(string key)
    {
        if (!File.Exists(SettingsPath)) return string.Empty;
        var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsPath));
        return settings != null && settings.TryGetValue(key, out var value) && value != null ? value : string.Empty;
    }
}
