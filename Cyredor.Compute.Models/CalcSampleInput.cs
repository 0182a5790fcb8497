using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models;

/// <summary>
/// A single sample input for a sample
/// </summary>
[Serializable]
public class CalcSampleInput
{
    /// <summary>
    /// Primary key of the CalcSampleInput
    /// </summary>
    [Required]
    public int CalcSampleInputId { get; set; }

    /// <summary>
    /// The description/name of the sample input
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Value of the sample input, serialized as string but in json format for non-primitives
    /// </summary>
    [Required]
    public string Value { get; set; }

    /// <summary>
    /// Foreign key relation to CalcSample that this input belongs to
    /// </summary>
    [Required]
    public int CalcSampleId { get; set; }

    /// <summary>
    /// CalcSample that this input belongs to
    /// </summary>
    public CalcSample CalcSample { get; set; }
}
