/*
 * Internal exception type that adds no state; its constructors only pass a message and inner
 * exception to the base.
 */
namespace Cyredor.Compute.Connect.Exceptions;

internal class ProxyFileNotFound : Exception
{
    public ProxyFileNotFound() { }

    public ProxyFileNotFound(string message)
        : base(message) { }

    public ProxyFileNotFound(string message, Exception inner)
        : base(message, inner) { }
}
