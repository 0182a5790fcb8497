using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// A pointer to a SID.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly unsafe struct PSID : IEquatable<PSID>
{
    internal readonly void* Value;
    /// <summary>
    /// Holds only the address of a SID; freeing the memory is the owner's job, as FunctionSandbox
    /// does with FreeSid.
    /// </summary>
    internal PSID(void* value) => Value = value;

    public static implicit operator void*(PSID value) => value.Value;

    public static explicit operator PSID(void* value) => new(value);

    /// <summary>
    /// Compares addresses, not SID contents, so two separate copies of the same SID are unequal.
    /// </summary>
    public static bool operator ==(PSID left, PSID right) => left.Value == right.Value;

    public static bool operator !=(PSID left, PSID right) => !(left == right);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    public bool Equals(PSID other) => Value == other.Value;

    /// <inheritdoc cref = "ValueType.Equals(object?)" />
    public override bool Equals(object obj) => obj is PSID other && Equals(other);

    /// <summary>
    /// Serves as the default hash function. 
    /// </summary>
    public override int GetHashCode() => unchecked((int)Value);
}
