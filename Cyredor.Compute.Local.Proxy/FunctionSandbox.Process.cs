/*
 * Starts a function's executable on Windows inside an AppContainer and grants that container
 * access to named objects. CreateProcess sets up the container and its grants first, then launches
 * ExecutablePath with an attribute list naming the container SID, and keeps only the new process
 * id. AllowNamedObjectAccess merges a grant for the same SID into the existing DACL of a file or
 * kernel object given by name. Both methods read _pAppContainerSid, so it must hold the container
 * SID before they run.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Security.Authorization;
using Windows.Win32.System.Threading;

namespace Cyredor.Compute.Local.Proxy
{
    public partial class FunctionSandbox
    {
        /// <summary>
        /// Creates the AppContainer, grants it the folders and the semaphore, and starts
        /// ExecutablePath inside it in the working directory. Windows only.
        /// </summary>
        private void CreateProcess()
        {
            // The container and the grants come before the launch, because the process gets its
            // AppContainer token when it is created.
            CreateAppContainer();
            GrantFileSystemAccess();
            GrantSemaphoreAccess();
            unsafe
            {
                // cb holds the size of the extended struct; with EXTENDED_STARTUPINFO_PRESENT on
                // the CreateProcess call, it tells Windows to read lpAttributeList after the basic
                // fields.
                var startupInfo = new STARTUPINFOEXW();
                startupInfo.StartupInfo.cb = (uint)sizeof(STARTUPINFOEXW);
                // Called with a null list, this only reports the byte size needed for one
                // attribute; the call is expected to fail, so its result is not checked.
                PInvoke.InitializeProcThreadAttributeList(default, 1, 0, out nuint size);
                // The list lives in unmanaged memory so its address stays fixed while Windows
                // writes it; the finally block frees it.
                var attributeList = Marshal.AllocHGlobal((nint)size);
                startupInfo.lpAttributeList = new LPPROC_THREAD_ATTRIBUTE_LIST((void*)attributeList);
                try
                {
                    // The second call initialises the allocated buffer for the same count of one
                    // attribute that the sizing call used.
                    if (!PInvoke.InitializeProcThreadAttributeList(startupInfo.lpAttributeList, 1, 0, out size))
                    {
                        throw new Exception($"Failed to initialise the attribute list. Error {Marshal.GetLastWin32Error()}");
                    }
                    // Only the SID is set, so Capabilities stays null and CapabilityCount zero,
                    // and the process gets no capabilities. The struct is a local that
                    // CreateProcess reads inside this block, so its address stays valid.
                    var capabilities = new SECURITY_CAPABILITIES { AppContainerSid = _pAppContainerSid };
                    if (!PInvoke.UpdateProcThreadAttribute(startupInfo.lpAttributeList, 0, PInvoke.PROC_THREAD_ATTRIBUTE_SECURITY_CAPABILITIES, &capabilities, (nuint)sizeof(SECURITY_CAPABILITIES), null, null))
                    {
                        throw new Exception($"Failed to set the app container. Error {Marshal.GetLastWin32Error()}");
                    }

                    // Quoting the path keeps a path with spaces as the program name, with _args as
                    // the rest of the command line.
                    var commandLine = $"\"{ExecutablePath}\" {_args}\0";
                    var processInformation = new PROCESS_INFORMATION();
                    // A null _workingDirectory pins to a null pointer, and the child then starts
                    // in this process's current directory.
                    fixed (char* application = ExecutablePath)
                    fixed (char* command = commandLine)
                    fixed (char* directory = _workingDirectory)
                    {
                        // Passing the STARTUPINFOEXW address as STARTUPINFOW* works because
                        // StartupInfo is its first field. The false argument means the child
                        // inherits none of this process's handles.
                        if (!PInvoke.CreateProcess(application, command, null, null, false, PROCESS_CREATION_FLAGS.EXTENDED_STARTUPINFO_PRESENT, null, directory, (STARTUPINFOW*)&startupInfo, &processInformation))
                        {
                            throw new Exception($"Failed to start '{ExecutablePath}' in the app container. Error {Marshal.GetLastWin32Error()}");
                        }
                    }
                    // Only the id is kept. Both handles are closed at once, so this object holds
                    // no handle to the process and later work on it can only go by id.
                    ProcessId = processInformation.dwProcessId;
                    PInvoke.CloseHandle(processInformation.hThread);
                    PInvoke.CloseHandle(processInformation.hProcess);
                }
                finally
                {
                    // The attribute list is deleted before the memory holding it is freed; this
                    // runs on success and on every throw after the allocation.
                    PInvoke.DeleteProcThreadAttributeList(startupInfo.lpAttributeList);
                    Marshal.FreeHGlobal(attributeList);
                }
            }
        }

        /// <summary>
        /// Adds an entry granting the app container's SID the access mask to the object's DACL.
        /// </summary>
        private void AllowNamedObjectAccess(string objectName, SE_OBJECT_TYPE objectType, uint accessMask)
        {
            unsafe
            {
                ACL* oldAcl;
                // oldAcl points inside descriptor, so it is used only before descriptor is freed
                // in the finally block.
                var error = PInvoke.GetNamedSecurityInfo(objectName, objectType, OBJECT_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, null, null, &oldAcl, null, out PSECURITY_DESCRIPTOR descriptor);
                if (error != WIN32_ERROR.ERROR_SUCCESS)
                {
                    throw new Exception($"Failed to read the security of '{objectName}'. Error {(uint)error}");
                }
                // It starts as null so the finally block frees nothing when SetEntriesInAcl fails
                // before allocating.
                ACL* newAcl = null;
                try
                {
                    // The inherit flags make a grant on a folder reach its files and subfolders.
                    // With TRUSTEE_IS_SID, ptstrName carries the SID pointer rather than a name.
                    var access = new EXPLICIT_ACCESS_W
                    {
                        grfAccessPermissions = accessMask,
                        grfAccessMode = ACCESS_MODE.GRANT_ACCESS,
                        grfInheritance = ACE_FLAGS.OBJECT_INHERIT_ACE | ACE_FLAGS.CONTAINER_INHERIT_ACE,
                        Trustee = new TRUSTEE_W { TrusteeForm = TRUSTEE_FORM.TRUSTEE_IS_SID, TrusteeType = TRUSTEE_TYPE.TRUSTEE_IS_WELL_KNOWN_GROUP, ptstrName = (char*)_pAppContainerSid.Value },
                    };
                    // This builds a new ACL from the old entries plus this one and leaves the
                    // object unchanged until SetNamedSecurityInfo writes it. It returns a Win32
                    // error code, 0 on success.
                    var result = PInvoke.SetEntriesInAcl(1, &access, oldAcl, &newAcl);
                    if (result != 0)
                    {
                        throw new Exception($"Failed to add the access entry for '{objectName}'. Error {result}");
                    }
                    // Only the DACL is written, so the object's owner, group and SACL stay as they
                    // were.
                    fixed (char* name = objectName)
                    {
                        result = PInvoke.SetNamedSecurityInfo(name, objectType, OBJECT_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, default, default, newAcl, null);
                    }
                    if (result != 0)
                    {
                        throw new Exception($"Failed to set the security of '{objectName}'. Error {result}");
                    }
                }
                finally
                {
                    // Both were allocated with LocalAlloc, which FreeHGlobal frees.
                    Marshal.FreeHGlobal((IntPtr)newAcl);
                    Marshal.FreeHGlobal((IntPtr)descriptor.Value);
                }
            }
        }
    }
}
