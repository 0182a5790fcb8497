/*
 * Settable data holder for one function call request. It names an assembly, a type and a method,
 * and carries several flags, a result type name and two input lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Cyredor.Compute.Local.Proxy.Data;

namespace Cyredor.Compute.Local.Proxy
{
    public class FunctionServiceBody
    {
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
        public string MethodName { get; set; }
        public bool IsStatic { get; set; }
        public bool IsConstructor { get; set; }
        public bool IsBatch { get; set; }
        public string ResultType { get; set; }
        public List<Input> Inputs { get; set; }
        public List<InvokeFullInput> AllCalcInputs { get; set; }
        public bool IsWarmingSignal { get; set; }
        public bool Parallel { get; set; }
    }
}
