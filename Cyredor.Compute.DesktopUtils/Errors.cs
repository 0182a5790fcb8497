/*
 * Carries a list of error messages in its errors property.
 */
namespace Cyredor.Compute.DesktopUtils;

public class Errors
{
    public List<string> errors { get; set; }
}
