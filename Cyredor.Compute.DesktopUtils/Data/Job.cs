namespace Cyredor.Compute.DesktopUtils.Data;

/// <summary>
/// A job from the job directory; jobs are the same when their job codes are.
/// </summary>
public class Job
{
    public string JobCode { get; set; }
    public DateTime LastUsed { get; set; }

    public override bool Equals(object obj) => obj is Job other && other.JobCode == JobCode;

    public override int GetHashCode() => JobCode?.GetHashCode() ?? 0;
}
