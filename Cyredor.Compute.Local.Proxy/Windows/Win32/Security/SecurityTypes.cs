// The security types that Program.cs and FunctionSandbox use.
using Windows.Win32.Foundation;

namespace Windows.Win32.Security
{
    internal enum WELL_KNOWN_SID_TYPE
    {
    }

    /// <summary>
    /// Chooses which part of a security descriptor is read or written. Only the DACL value is
    /// defined.
    /// </summary>
    [global::System.Flags]
    internal enum OBJECT_SECURITY_INFORMATION : uint
    {
        DACL_SECURITY_INFORMATION = 0x00000004,
    }

    /// <summary>
    /// Mirrors the Win32 ACL header field by field, since Windows reads it by pointer; the access
    /// entries follow it in the same block, so FunctionSandbox handles it only through ACL*.
    /// </summary>
    internal struct ACL
    {
        internal byte AclRevision;
        internal byte Sbz1;
        internal ushort AclSize;
        internal ushort AceCount;
        internal ushort Sbz2;
    }

    internal unsafe struct SECURITY_ATTRIBUTES
    {
        internal uint nLength;
        internal void* lpSecurityDescriptor;
        internal BOOL bInheritHandle;
    }

    internal struct SID_AND_ATTRIBUTES
    {
        internal PSID Sid;
        internal uint Attributes;
    }

    /// <summary>
    /// The AppContainer a process is created in (PROC_THREAD_ATTRIBUTE_SECURITY_CAPABILITIES).
    /// </summary>
    internal unsafe struct SECURITY_CAPABILITIES
    {
        /// <summary>
        /// FunctionSandbox sets only this field; a null Capabilities with a zero count gives the
        /// container no capabilities.
        /// </summary>
        internal PSID AppContainerSid;
        internal SID_AND_ATTRIBUTES* Capabilities;
        internal uint CapabilityCount;
        internal uint Reserved;
    }
}

namespace Windows.Win32.Security.Authorization
{
    /// <summary>
    /// These are the Win32 values: 1 names a file or folder by path, 6 a named kernel object such
    /// as a semaphore.
    /// </summary>
    internal enum SE_OBJECT_TYPE
    {
        SE_FILE_OBJECT = 1,
        SE_KERNEL_OBJECT = 6,
    }

    internal enum ACCESS_MODE
    {
        GRANT_ACCESS = 1,
    }

    internal enum TRUSTEE_FORM
    {
        TRUSTEE_IS_SID = 0,
    }

    internal enum TRUSTEE_TYPE
    {
        TRUSTEE_IS_WELL_KNOWN_GROUP = 5,
    }

    internal enum MULTIPLE_TRUSTEE_OPERATION
    {
        NO_MULTIPLE_TRUSTEE = 0,
    }

    /// <summary>
    /// With both flags, a grant on a folder is inherited by the files (object) and subfolders
    /// (container) beneath it.
    /// </summary>
    [global::System.Flags]
    internal enum ACE_FLAGS : uint
    {
        OBJECT_INHERIT_ACE = 0x1,
        CONTAINER_INHERIT_ACE = 0x2,
    }

    /// <summary>
    /// A null pMultipleTrustee with NO_MULTIPLE_TRUSTEE, the zero default, describes a single
    /// trustee. With TRUSTEE_IS_SID, ptstrName holds a SID pointer cast to a string pointer.
    /// </summary>
    internal unsafe struct TRUSTEE_W
    {
        internal TRUSTEE_W* pMultipleTrustee;
        internal MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;
        internal TRUSTEE_FORM TrusteeForm;
        internal TRUSTEE_TYPE TrusteeType;
        internal PWSTR ptstrName;
    }

    /// <summary>
    /// One entry for SetEntriesInAcl: which rights, whether they are granted, how they are
    /// inherited and to which trustee.
    /// </summary>
    internal struct EXPLICIT_ACCESS_W
    {
        internal uint grfAccessPermissions;
        internal ACCESS_MODE grfAccessMode;
        internal ACE_FLAGS grfInheritance;
        internal TRUSTEE_W Trustee;
    }
}
