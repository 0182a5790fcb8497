namespace Cyredor.Compute.Local.Proxy.Services;

/// <summary>
/// The raw structure for adding a 'usage consumption' to Compute Local - not an actual model.
/// </summary>
public class RawUsage {
    /// <summary>
    /// The job number the usage is recorded against.
    /// </summary>
    public string JobNumber { get; set; }

    /// <summary>
    /// The name of the invoking client (usuall the intent name).
    /// </summary>
    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// The ID of the calculation.
    /// </summary>
    public int CalcId { get; set; }

    /// <summary>
    /// The number of iterations the usage represents (least one).
    /// </summary>
    public int Count { get; set; } = 1;

    /// <summary>
    /// The date of time the usage was recorded - normally DateTime.UtcNow).
    /// </summary>
    public DateTime Date { get; set; } = DateTime.UtcNow;
}
