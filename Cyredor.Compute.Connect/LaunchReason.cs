/*
 * Enum of three launch reasons, numbered 0 to 2 by declaration order.
 */
namespace Cyredor.Compute.Connect;

public enum LaunchReason
{
    Full,
    Scraps,
    Timeout,
}
