namespace Cyredor.Compute.Models;

using System;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// An Cyredor Compute Client
/// </summary>
[Serializable]
public class Client
{
    /// <summary>
    /// Primary key for Cyredor Compute Client entries in the DB
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Name of the client that performed the calc output
    /// </summary>
    [Required]
    public string Name { get; set; }
}
