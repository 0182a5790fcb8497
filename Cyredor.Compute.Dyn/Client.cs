/*
 * Exposes one process-wide Connection that any code may read or replace.
 */
using Cyredor.Compute.Connect;

namespace Cyredor.Compute.Dyn
{
    public static class Client
    {
        public static Connection Connection { get; set; } = new Connection();
    }
}
