namespace Cyredor.Compute.Models;
using System;

/// <summary>
/// Represents a calculation marked as favourite by a user
/// </summary>
[Serializable]
public class FavCalc
{
    /// <summary>
    /// Primary key for favourite calc entries in the DB
    /// </summary>
    public int FavCalcId { get; set; }

    public string Name { get; set; }

    public string Api { get; set; }

    public DateTime Date { get; set; }

    public int UserId { get; set; }

    public virtual User User { get; set; }

    public FavCalc(string name, string api, int userId)
    {
        Name = name;
        Api = api;
        UserId = userId;
        // The date is stored as UTC at construction; nothing here updates it later.
        Date = DateTime.Now.ToUniversalTime();
    }
}
