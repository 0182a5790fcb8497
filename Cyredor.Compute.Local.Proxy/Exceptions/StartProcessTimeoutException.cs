/*
 * Signals that a started function process failed to signal its semaphore within 30 seconds.
 */
namespace Cyredor.Compute.Local.Proxy.Exceptions;

public class StartProcessTimeoutException : Exception
{
    public StartProcessTimeoutException(){ }
    public StartProcessTimeoutException(string message) : base(message) { }
    public StartProcessTimeoutException(string message, Exception inner) : base(message, inner) { }
}
