// The Win32 foundation types that Program.cs, Extensions.cs and FunctionSandbox use.
using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// A Win32 BOOL: zero is false, anything else true.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly struct BOOL
{
    internal readonly int Value;

    internal BOOL(bool value) => Value = value ? 1 : 0;

    public static implicit operator bool(BOOL value) => value.Value != 0;

    public static implicit operator BOOL(bool value) => new(value);
}

/// <summary>
/// A COM result code; a negative value is a failure.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly struct HRESULT
{
    internal readonly int Value;

    internal bool Failed => Value < 0;
}

/// <summary>
/// A kernel object handle.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly struct HANDLE
{
    internal readonly IntPtr Value;
}

/// <summary>
/// A Win32 error code.
/// </summary>
internal enum WIN32_ERROR : uint
{
    ERROR_SUCCESS = 0,
}
