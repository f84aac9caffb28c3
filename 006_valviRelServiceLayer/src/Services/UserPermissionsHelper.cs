using System;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    public static class UserPermissionsHelper
    {
        /// <summary>
        /// Any one of these groups counts as admin, whether the account is local, domain or
        /// enterprise.
        /// </summary>
        private static readonly WellKnownSidType[] _adminWellKnownSidTypes = { WellKnownSidType.AccountAdministratorSid, WellKnownSidType.AccountDomainAdminsSid, WellKnownSidType.AccountEnterpriseAdminsSid, WellKnownSidType.BuiltinAdministratorsSid };

        public static bool IsRunningAsAdminSafe()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    // With UAC on, this is false for an admin running unelevated, because the
                    // filtered token drops the role.
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch
            {
                return false;
            }
        }
        
        public static bool IsRunningAsSystemSafe()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return identity.IsSystem;
                }
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Matching ignores case but only covers drive C; a system profile on another drive is not
        /// recognised.
        /// </summary>
        public static bool IsProbableSystemPath(this string executingPath)
        {
            if (string.IsNullOrEmpty(executingPath))
                return false;
            
            var lowerPath = executingPath.ToLower();
            return new[]
            {
                @"C:\Windows\System32\config\systemprofile",
                @"C:\Windows\SysWOW64\config\systemprofile"
            }.Any(x => lowerPath.StartsWith(x.ToLower()));
        }
        
                
        public static bool CanRunAsAdminSafe()
        {
            // Interop fallback: an unelevated admin still carries the admin group in its token, so
            // this answers "could elevate" rather than "is elevated".
            return IsRunningAsAdminSafe() || _CanBeAdminInteropSafe();
        }

        /// <summary>
        /// Queries account groups through the directory service, which can be slow on domain
        /// machines.
        /// </summary>
        public static bool CanRunAsAdminUserPrincipalSlowSafe()
        {
            return IsRunningAsAdminSafe() || _CanBeAdminFromUserPrinicpalSafe();
        }
        
        
        /// <summary>
        /// Determine if UAC (User Account Control) is enabled by the OS.
        /// Typically if it is not enabled, then all admin execution can be assumed, if UAC is disabled.
        /// </summary>
        public static bool IsUACEnabled()
        {
            try
            {
                object value = Registry.LocalMachine
                    .OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System")
                    ?.GetValue("EnableLUA");
                
                // A missing key or a non-int value counts as enabled, and so does a read failure
                // below; only an explicit value other than 1 reports UAC as off.
                return value is int i ? i == 1 : true;
            }
            catch
            {
                return true;
            }
        }
        
        private static bool _CanBeAdminFromUserPrinicpalSafe()
        {
            try
            {
                var current = UserPrincipal.Current;
                // ToArray forces the whole enumeration inside the try, so a failure partway
                // through is caught here.
                return current?.GetAuthorizationGroups().ToArray()
                    .Any(x => _adminWellKnownSidTypes.Any(x.Sid.IsWellKnown)) ?? false;
            }
            catch (InvalidCastException e) when (e.Message.Contains("Unable to cast object of type 'System.DirectoryServices.AccountManagement.GroupPrincipal' to type 'System.DirectoryServices.AccountManagement.UserPrincipal'."))
            {
                return false;
            }
            catch
            {
                return false;
            }
        }
        
        [StructLayout(LayoutKind.Sequential)]
        private struct _SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        [DllImport("kernel32", EntryPoint = "GetCurrentProcess")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32", EntryPoint = "OpenProcessToken")]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("advapi32", EntryPoint = "GetTokenInformation")]
        private static extern bool GetTokenInformation(IntPtr hToken, uint tokenInfoClass, IntPtr TokenInformation, int tokeInfoLength, ref int reqLength);
    
        [DllImport("advapi32", EntryPoint = "IsWellKnownSid")]
        private static extern bool IsWellKnownSid(IntPtr pSid, int sidType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        
        // Constants for OpenProcessToken
        const int
            STANDARD_RIGHTS_REQUIRED = (0x000F0000),
            TOKEN_ASSIGN_PRIMARY = (0x0001),
            TOKEN_DUPLICATE = (0x0002),
            TOKEN_IMPERSONATE = (0x0004),
            TOKEN_QUERY = (0x0008),
            TOKEN_QUERY_SOURCE = (0x0010),
            TOKEN_ADJUST_GROUPS = (0x0040),
            TOKEN_ADJUST_PRIVILEGES = (0x0020),
            TOKEN_ADJUST_SESSIONID = (0x0100),
            TOKEN_ADJUST_DEFAULT = (0x0080),
            TOKEN_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED |
                                TOKEN_ASSIGN_PRIMARY |
                                TOKEN_DUPLICATE |
                                TOKEN_IMPERSONATE |
                                TOKEN_QUERY |
                                TOKEN_QUERY_SOURCE |
                                TOKEN_ADJUST_GROUPS |
                                TOKEN_ADJUST_PRIVILEGES |
                                TOKEN_ADJUST_SESSIONID |
                                TOKEN_ADJUST_DEFAULT);

        private static bool _CanBeAdminInteropSafe()
        {
             IntPtr ptr = IntPtr.Zero;
            try
            {
                IntPtr hToken = IntPtr.Zero;
                // Return values are unchecked; a failed open leaves the handle at zero, the later
                // calls fail, and the result ends as false.
                OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, ref hToken);
     
                int tokenInfLength = 0;
                // The first call with a zero-length buffer only reports the size needed for the
                // group list.
                GetTokenInformation(hToken, 2 /* TokenGroups */, IntPtr.Zero, 0, ref tokenInfLength);

                ptr = Marshal.AllocHGlobal(tokenInfLength);
                GetTokenInformation(hToken, 2, ptr, tokenInfLength, ref tokenInfLength);

                // The buffer starts with a 32-bit group count followed by SID/attribute pairs. The
                // pairs are pointer-aligned, so they begin one pointer size into the buffer.
                int groupCount = Marshal.ReadInt32(ptr);
                IntPtr offset = IntPtr.Add(ptr, IntPtr.Size);
                // The pair is 8 bytes in a 32-bit process and 16 in a 64-bit one, because of the
                // pointer and padding.
                int saaSize = Marshal.SizeOf(typeof(_SID_AND_ATTRIBUTES));

                for (int i = 0; i < groupCount; i++)
                {
                    var saa = (_SID_AND_ATTRIBUTES) Marshal.PtrToStructure(offset, typeof(_SID_AND_ATTRIBUTES));
                    if (_adminWellKnownSidTypes.Any(adminType => IsWellKnownSid(saa.Sid, (int)adminType)))
                        return true;
                    offset = IntPtr.Add(offset, saaSize);
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Frees the buffer on every path, including an early return.
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// This function uses interop to inspect the process owner and identify if it has Admin privileges.
        ///
        /// In general you cannot call this if you don't have admin privileges because this clearly must not be an admin process,
        /// the testing to answer that question requires admin privileges.
        ///
        /// If <paramref name="resultFromAccessDenied"/> is false, we assume the caller does not have admin permissions.
        ///
        /// If <paramref name="resultFromAccessDenied"/> is true, we assume the caller does have admin permissions.
        /// </summary>
        public static bool IsProcessOwnerAdminSafe(Process process, bool resultFromAccessDenied, Func<Exception, bool> fnResultFromException)
        {
            // We only ever seem to get a null value for the process when it has admin privileges AND that ONLY occurs when we're
            // starting a process, once, in a service.
            //
            // The flag <paramref name="resultFromAccessDenied"/> allows us to essentially assume the restricted process had admin permissions and NOT run this code.
            if (process == null)
                return false;
            
            try
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    // TOKEN_ALL_ACCESS on another process's token is what raises the access-denied
                    // case handled below.
                    OpenProcessToken(process.Handle, TOKEN_ALL_ACCESS, ref ptr);
                    var id = new WindowsIdentity(ptr);
                    return id.Groups?.OfType<SecurityIdentifier>()
                        .Any(x => x.IsValidTargetType(typeof(SecurityIdentifier)) && (x.IsWellKnown(WellKnownSidType.AccountAdministratorSid) || x.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid))) ?? false;
                }
                finally
                {
                    CloseHandle(ptr);
                }
            }
            catch (InvalidOperationException ex) when (ex.Message.StartsWith("Cannot process request because the process (") && ex.Message.EndsWith(") has exited."))
            {
                // Ignore the exception where a Win32Exception may be seen and that access may be being denied to non-elevated process attempting to get info about an elevated process,
                // in this case we'd default to retruning FALSE in this function anyway so there's nothing more we can do than that anyway about it.
                return false;
            }
            catch (Win32Exception ex) when (ex.Message.Contains("Access is denied"))
            {
                // Denied access is taken as a sign the target is elevated; the caller picks the
                // answer.
                return resultFromAccessDenied;
            }
            catch (Exception ex)
            {
                // Any other error is left for the caller to interpret.
                return fnResultFromException(ex);
            }
        }
    }
}
