/*
 * Creates IDrameZoCall objects through GetCallObject for callers needing that interface.
 */
using Cyredor.Compute.Local.Proxy.Services.Wrappers;

namespace Cyredor.Compute.Local.Proxy.Services.Factories;

public interface IDrameZoServiceFactory
{
    IDrameZoCall GetCallObject();
}
