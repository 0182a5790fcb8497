using System;
using System.Diagnostics;

namespace Windows.Win32.Security;

/// <summary>
/// A pointer to a SECURITY_DESCRIPTOR structure.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly unsafe struct PSECURITY_DESCRIPTOR : IEquatable<PSECURITY_DESCRIPTOR>
{
    internal readonly void* Value;
    /// <summary>
    /// Wraps the address of a security descriptor without owning or freeing it.
    /// </summary>
    internal PSECURITY_DESCRIPTOR(void* value) => Value = value;

    public static implicit operator void*(PSECURITY_DESCRIPTOR value) => value.Value;

    /// <summary>
    /// Building one from void* is explicit, while turning it back into void* is implicit, so raw
    /// pointers are not wrapped by accident.
    /// </summary>
    public static explicit operator PSECURITY_DESCRIPTOR(void* value) => new(value);

    /// <summary>
    /// Equality and hashing use the address only, never the contents of the descriptor.
    /// </summary>
    public static bool operator ==(PSECURITY_DESCRIPTOR left, PSECURITY_DESCRIPTOR right) => left.Value == right.Value;

    public static bool operator !=(PSECURITY_DESCRIPTOR left, PSECURITY_DESCRIPTOR right) => !(left == right);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    public bool Equals(PSECURITY_DESCRIPTOR other) => Value == other.Value;

    /// <inheritdoc cref = "ValueType.Equals(object?)" />
    public override bool Equals(object obj) => obj is PSECURITY_DESCRIPTOR other && Equals(other);

    /// <summary>
    /// Serves as the default hash function. 
    /// </summary>
    public override int GetHashCode() => unchecked((int)Value);
}
