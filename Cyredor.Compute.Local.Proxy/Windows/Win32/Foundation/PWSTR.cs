using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// A pointer to a null-terminated Unicode string.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly unsafe struct PWSTR : IEquatable<PWSTR>
{
    internal readonly char* Value;
    /// <summary>
    /// Writable form of PCWSTR; it converts implicitly to PCWSTR, but there is no conversion back.
    /// </summary>
    internal PWSTR(char* value) => Value = value;

    public static implicit operator char*(PWSTR value) => value.Value;

    public static implicit operator PWSTR(char* value) => new(value);

    public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;

    public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    public bool Equals(PWSTR other) => Value == other.Value;

    /// <inheritdoc cref = "ValueType.Equals(object?)" />
    public override bool Equals(object obj) => obj is PWSTR other && Equals(other);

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
            // Same null-safe count as PCWSTR: it stops at the first null character and gives 0 for
            // a null pointer.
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
    /// Get the string for this <see cref="PWSTR"/>. This will be null if <see cref="Value"/> is null.
    /// </summary>
    public override string ToString() => Value != null ? new(Value) : default;

    /// <summary>
    /// The returned span is writable and changes the native buffer in place.
    /// </summary>
    internal Span<char> AsSpan() => Value == null ? default : new Span<char>(Value, Length);
}
