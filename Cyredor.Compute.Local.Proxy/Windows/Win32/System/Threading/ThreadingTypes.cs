// The process creation types that Program.cs and FunctionSandbox use.
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Threading
{
    [global::System.Flags]
    internal enum PROCESS_CREATION_FLAGS : uint
    {
        /// <summary>
        /// Tells CreateProcess that its startup-info pointer is a STARTUPINFOEXW, so
        /// lpAttributeList is read.
        /// </summary>
        EXTENDED_STARTUPINFO_PRESENT = 0x00080000,
    }

    internal unsafe struct STARTUPINFOW
    {
        internal uint cb;
        internal PWSTR lpReserved;
        internal PWSTR lpDesktop;
        internal PWSTR lpTitle;
        internal uint dwX;
        internal uint dwY;
        internal uint dwXSize;
        internal uint dwYSize;
        internal uint dwXCountChars;
        internal uint dwYCountChars;
        internal uint dwFillAttribute;
        internal uint dwFlags;
        internal ushort wShowWindow;
        internal ushort cbReserved2;
        internal byte* lpReserved2;
        internal HANDLE hStdInput;
        internal HANDLE hStdOutput;
        internal HANDLE hStdError;
    }

    /// <summary>
    /// StartupInfo must stay the first field so a pointer to this struct can be passed where a
    /// STARTUPINFOW pointer is expected.
    /// </summary>
    internal struct STARTUPINFOEXW
    {
        internal STARTUPINFOW StartupInfo;
        internal LPPROC_THREAD_ATTRIBUTE_LIST lpAttributeList;
    }

    /// <summary>
    /// CreateProcess fills this in; the caller owns both handles and has to close them.
    /// </summary>
    internal struct PROCESS_INFORMATION
    {
        internal HANDLE hProcess;
        internal HANDLE hThread;
        internal uint dwProcessId;
        internal uint dwThreadId;
    }
}
