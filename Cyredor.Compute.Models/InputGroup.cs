using System.ComponentModel.DataAnnotations;

namespace Cyredor.Compute.Models;

/// <summary>
/// Entity for grouping of inputs within a calculation
/// </summary>
[Serializable]
public class InputGroup
{
    /// <summary>
    /// Database primary key
    /// </summary>
    public int InputGroupId { get; set; }

    /// <summary>
    /// Sting reference for the group
    /// </summary>
    [MaxLength(100)]
    public string GroupReference { get; set; }

    /// <summary>
    /// Title of the group
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Description of this group
    /// </summary>
    public string Description { get; set; }


    /// <summary>
    /// List of inputs associated to this group
    /// </summary>
    public List<Input> Inputs { get; set; }

    /// <summary>
    /// Calc associated to this group
    /// </summary>
    public Calc Calc { get; set; }

}
