/*
 * Internal exception type carrying only a message and an optional inner exception, with no fields
 * or behaviour of its own.
 */
using System;

namespace Cyredor.Compute.Connect.Exceptions;

internal class ProxyNotAliveException : Exception
{
    public ProxyNotAliveException() { }

    public ProxyNotAliveException(string message)
        : base(message) { }

    public ProxyNotAliveException(string message, Exception inner)
        : base(message, inner) { }
}
