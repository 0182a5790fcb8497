using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models;

/// <summary>
/// Sample definition 
/// </summary>
[Serializable]
public class CalcSample
{
    /// <summary>
    /// Primary key of the sample
    /// </summary>
    [Required]
    public int CalcSampleId { get; set; }

    /// <summary>
    /// Sample title
    /// </summary>
    [Required]
    public string Title { get; set; }

    /// <summary>
    /// Sample description
    /// </summary>
    [Required]
    public string Description { get; set; }

    /// <summary>
    /// List of inputs for the sample
    /// </summary>
    [Required]
    public List<CalcSampleInput> CalcSampleInputs { get; set; }

    /// <summary>
    /// Foreign key id of calculation related to Sample
    /// </summary>
    [Required]
    public int CalcId { get; set; }

    /// <summary>
    /// Calculation that this sample relates to
    /// </summary>
    public Calc Calc { get; set; }
}
