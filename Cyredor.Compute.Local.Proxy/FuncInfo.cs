/*
 * Plain settable data holder pairing a numeric id and a job number with a list of inputs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Cyredor.Compute.Local.Proxy.Data;

namespace Cyredor.Compute.Local.Proxy
{
    public class FuncInfo
    {
        public int Id { get; set; }
        public string JobNumber { get; set; }
        public List<Input> Inputs { get; set; }
    }
}
