namespace Cyredor.Compute.Models;

using System;
using System.Collections.Generic;

/// <summary>
/// Input parameter definition
/// </summary>
[Serializable]
public class Input : Param
{
    /// <summary>
    /// Primary key of the input
    /// </summary>
    public int InputId { get; set; }

    /// <summary>
    /// Indicates whether this input is the self relation input for an iterator
    /// </summary>
    public bool IsSelf { get; set; }

    /// <summary>
    /// Indicates whether this input is optional for the calculation
    /// </summary>
    public bool IsOptional { get; set; }

    /// <summary>
    /// List of allowed string values for the input. This list will be persisted to the database as a single comma-separated string
    /// </summary>
    public List<string> Values { get; set; }

    /// <summary>
    /// Reference to an input group, this is the database PrimaryKey
    /// </summary>
    public InputGroup InputGroup { get; set; }

    /// <summary>
    /// The default value for this input is one is not provided
    /// </summary>
    public string DefaultValue { get; set; }

    /// <summary>
    /// Defines file types allowed for the input, only applies to File inputs. This list will be persisted to the database as a single comma-separated string
    /// </summary>
    public List<string> FileTypes { get; set; }
}
