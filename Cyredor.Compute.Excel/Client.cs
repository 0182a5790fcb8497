/*
 * Holds one shared Connection, created when the class is first used, that any caller can read or
 * replace.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.Excel.Models;
using Newtonsoft.Json;

namespace Cyredor.Compute.Excel
{
    public static class Client
    {
        public static Connection Connection { get; set; } = new Connection();
    }
}
