/*
 * Sets up a Windows AppContainer sandbox for an executable. It obtains the container's SID, grants
 * access to folders and an optional semaphore through AllowNamedObjectAccess, and frees the SID on
 * disposal. The constructor records every path and name before it calls CreateProcess. This means
 * the grant helpers and CreateAppContainer can read those fields from that point on. The SID lives
 * in _pAppContainerSid, and _appContainerSidCreated tells Dispose whether there is one to free.
 */
using System;
using System.IO;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security;

namespace Cyredor.Compute.Local.Proxy
{
    public partial class FunctionSandbox : IDisposable
    {
        /// <summary>
        /// Pointer to the AppContainer SID. CreateAppContainer fills it from
        /// CreateAppContainerProfile or, if the profile already exists, from
        /// DeriveAppContainerSidFromAppContainerName.
        /// </summary>
        private PSID _pAppContainerSid;
        /// <summary>
        /// True only while _pAppContainerSid holds a SID that Dispose must release with FreeSid.
        /// </summary>
        private bool _appContainerSidCreated = false;
        private string _workingDirectory;
        private readonly string _args;
        private readonly string[] _readFileFolders;
        private readonly string[] _writeFileFolders;

        public string ExecutablePath { get; private set; }
        public string SandboxName { get; private set; }
        public uint ProcessId { get; private set; }

        public String SemaphoreName { get; private set; }

        public FunctionSandbox(string sandboxName, string executablePath, string semaphoreName, string[] readFileFolders, string[] writeFileFolders)
        {
            ExecutablePath = executablePath;
            // Directory of the executable, or an empty string when GetDirectoryName returns null,
            // for example for a root path.
            _workingDirectory = Path.GetDirectoryName(executablePath) ?? string.Empty;
            SandboxName = sandboxName;
            // A null name becomes empty, which GrantSemaphoreAccess treats as meaning there is no
            // semaphore.
            SemaphoreName = semaphoreName ?? string.Empty;
            _readFileFolders = readFileFolders;
            _writeFileFolders = writeFileFolders;
            // Runs last, so every field above is already set when it runs.
            CreateProcess();
        }

        /// <summary>
        /// A folder listed in more than one array gets one AllowNamedObjectAccess call per listing,
        /// in the order below.
        /// </summary>
        private void GrantFileSystemAccess()
        {
            // Grant full access to the working directory
            uint accessMask = 0x1F01FF; // FILE_ALL_ACCESS
            GrantFileSystemAccess(new string[] { _workingDirectory }, accessMask);

            // Grant read access to read-only paths
            accessMask = 0x120089; // FILE_GENERIC_READ
            GrantFileSystemAccess(_readFileFolders, accessMask);

            // Grant read and write access to writable paths
            accessMask = 0x12019F; // FILE_GENERIC_READ | FILE_GENERIC_WRITE
            GrantFileSystemAccess(_writeFileFolders, accessMask);

        }
        private void GrantFileSystemAccess(string[] paths, uint accessMask)
        {
            // A null array throws NullReferenceException here, and an empty array grants nothing.
            foreach (string path in paths)
            {
                AllowNamedObjectAccess(path, Windows.Win32.Security.Authorization.SE_OBJECT_TYPE.SE_FILE_OBJECT, accessMask);
            }
        }

        private void GrantSemaphoreAccess()
        {
            if (SemaphoreName != string.Empty)
            {
                // SYNCHRONIZE | SEMAPHORE_MODIFY_STATE
                AllowNamedObjectAccess(SemaphoreName, Windows.Win32.Security.Authorization.SE_OBJECT_TYPE.SE_KERNEL_OBJECT, 0x100002u);
            }
        }

        internal void CreateAppContainer()
        {
            unsafe
            {
                // Both are pinned so the native calls get stable addresses for the name and for
                // the field that receives the SID.
                fixed (char* SandboxNamePtr = SandboxName)
                fixed (PSID* ptr = &_pAppContainerSid)
                {
                    PCWSTR lpName = new PCWSTR(SandboxNamePtr);
                    // The same name serves as profile name, display name and description, and no
                    // capabilities are requested (null, 0).
                    var hr = PInvoke.CreateAppContainerProfile(lpName, lpName, lpName, null, 0, ptr);
                    // FacilityStatus keeps the low 16 bits, so HRESULT 0x800700B7 yields 183.
                    if (hr.Failed)
                    {
                        // ERROR_ALREADY_EXISTS
                        if (hr.FacilityStatus() == 183u)
                        {
                            // The profile already exists, so its SID is derived from the name
                            // instead of being created.
                            hr = PInvoke.DeriveAppContainerSidFromAppContainerName(SandboxName, out _pAppContainerSid);
                            if (hr.Failed)
                            {
                                throw new Exception($"Failed to obtain app container SID. Error {hr.FacilityStatus()}");
                            }
                        }
                        else
                        {
                            throw new Exception($"Failed to create app container. Error {hr.FacilityStatus()}");
                        }
                    }

                    // Set on both the create path and the derive path, so Dispose frees whichever
                    // SID was obtained.
                    _appContainerSidCreated = true;
                }
            }
        }

        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// Frees the SID at most once. The disposing flag is not consulted, so the release happens
        /// from both Dispose and the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    if (_appContainerSidCreated)
                    {
                        unsafe
                        {
                            PInvoke.FreeSid(_pAppContainerSid);
                            // Clears the pointer so no freed address stays in the field.
                            _pAppContainerSid = new PSID(null);
                            _appContainerSidCreated = false;
                        }
                    }
                }
                catch
                {
                    // some of these conditions may result in an exception
                    // after all, someone's already tried to get rid of these resources
                    // so for our purpose, no exception required
                }

                // Set even if FreeSid threw, so later calls do nothing.
                disposedValue = true;
            }
        }

        ~FunctionSandbox()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
