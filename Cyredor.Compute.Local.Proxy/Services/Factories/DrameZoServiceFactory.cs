using Cyredor.Compute.Local.Proxy.Services.Wrappers;
#pragma warning disable 1591
namespace Cyredor.Compute.Local.Proxy.Services.Factories;

/// <summary>
/// Creates an instance of conceptual call class
/// </summary>
public class DrameZoServiceFactory : IDrameZoServiceFactory {
    /// <summary>
    /// Returns a new stateless wrapper on every call.
    /// </summary>
    public IDrameZoCall GetCallObject() {
        return new DrameZoCall();
    }
}
