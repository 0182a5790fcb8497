using Cyredor.Compute.Connect;

namespace Cyredor.Compute.DesktopUtils;

/// <summary>
/// One shared connection for the whole add-in; replacing it affects every later caller.
/// </summary>
public static class Client
{
    /// <summary>
    /// Static connection object for use throughout addon
    /// </summary>
    public static Connection Connection { get; set; } = new Connection();
}
