/*
 * One named input value of a sample, linked to its sample by CalcSampleId.
 */
namespace Cyredor.Compute.Excel.Domain
{
    public class DrameZoSampleInput
    {
        public int CalcSampleInputId { get; set; }
        public int CalcSampleId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }


    }
}
