/*
 * Internal exception with the three usual constructors, holding nothing beyond the base message
 * and inner exception.
 */
using System;

namespace Cyredor.Compute.Connect.Exceptions;

internal class SocketNotFoundException : Exception
{
    public SocketNotFoundException() { }

    public SocketNotFoundException(string message)
        : base(message) { }

    public SocketNotFoundException(string message, Exception inner)
        : base(message, inner) { }
}
