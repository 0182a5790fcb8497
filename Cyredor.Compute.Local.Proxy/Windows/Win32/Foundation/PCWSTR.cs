using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// A pointer to a const, null-terminated Unicode string.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
internal readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
{
    internal readonly char* Value;
    /// <summary>
    /// Wraps a raw pointer without copying; the string must stay pinned or alive while this value
    /// is in use.
    /// </summary>
    internal PCWSTR(char* value) => Value = value;

    public static explicit operator char*(PCWSTR value) => value.Value;

    /// <summary>
    /// The implicit conversions let pinned char pointers and PWSTR values pass straight to APIs
    /// that take a PCWSTR.
    /// </summary>
    public static implicit operator PCWSTR(char* value) => new(value);

    public static implicit operator PCWSTR(PWSTR value) => new(value.Value);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    public bool Equals(PCWSTR other) => Value == other.Value;

    /// <inheritdoc cref = "ValueType.Equals(object?)" />
    public override bool Equals(object obj) => obj is PCWSTR other && Equals(other);

    /// <summary>
    /// Serves as the default hash function. 
    /// </summary>
    public override int GetHashCode() => unchecked((int)Value);

    /// <summary>
    /// Length, NOT including the null-terminating character.
    /// </summary>
    internal int Length
    {
        get
        {
            // Counts characters up to the first null; a null pointer gives 0 rather than an access
            // fault.
            char* ptr = Value;
            int length = 0;
            if (ptr != null)
            {
                while (*ptr != '\0')
                {
                    length++;
                    ptr++;
                }
            }
            return length;
        }
    }

    /// <summary>
    /// Get the string for this <see cref="PCWSTR"/>. This will be null if <see cref="Value"/> is null.
    /// </summary>
    public override string ToString() => Value != null ? new(Value) : default;

    private string DebuggerDisplay => ToString();

    /// <summary>
    /// The span covers only the characters before the terminator and is default when the pointer is
    /// null.
    /// </summary>
    internal ReadOnlySpan<char> AsSpan() => Value == null ? default : new ReadOnlySpan<char>(Value, Length);
}
