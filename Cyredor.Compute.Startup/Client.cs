/*
 * Exposes one shared, replaceable Connection, created when the class first initializes.
 */
using Cyredor.Compute.Connect;

namespace Cyredor.Compute.Startup;

public static class Client
{
    public static Connection Connection { get; set; } = new();
}
