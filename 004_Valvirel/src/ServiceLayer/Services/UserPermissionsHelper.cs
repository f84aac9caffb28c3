/*
 * Answers whether the current process runs as administrator or as SYSTEM, whether it could obtain
 * admin rights, and whether another process's owner is an admin. The quick check uses the current
 * token's role. The combined checks fall back to a group scan, either walking the raw token groups
 * through P/Invoke or querying the user's authorization groups from the directory, both matched
 * against one shared list of admin well-known SID types. Lookups that can fail return a fixed or
 * caller-chosen boolean instead of throwing.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    // This helper wraps MS DE-FACTO extension methods to IDENTITY objects
    // Because they could not get permsission to make them static
    public static class UserPermissionsHelper
    {
        #region windowsIdentity - checkRolesAdmin

        public static bool IsRunningAsAdminSafe()
        {
            try
            {
                using (var userIdentity = WindowsIdentity.GetCurrent())
                {
                    // Under UAC a non-elevated admin's filtered token fails this role check, so
                    // the CanRunAsAdmin methods add a group scan that can still find the
                    // membership.
                    return new WindowsPrincipal(userIdentity).IsInRole(WindowsBuiltInRole.Administrator);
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
                using (var userIdentity = WindowsIdentity.GetCurrent())
                {
                    return userIdentity.IsSystem;
                }
            }
            catch
            {
                return false;
            }
        }
        
        public static bool IsProbableSystemPath(string executingPath)
        {
            // Null or empty returns false; otherwise both sides are lowered so the prefix test
            // ignores case, e.g. "c:\windows\system32\config\systemprofile\AppData" matches.
            if (string.IsNullOrEmpty(executingPath))
            {
                return false;
            }
            
            var lowerPath = executingPath.ToLower();
            return new[]
            {
                @"C:\Windows\System32\config\systemprofile",
                @"C:\Windows\SysWOW64\config\systemprofile",
            }.Any(x => lowerPath.StartsWith(x.ToLower()));
        }

        public static bool CanRunAsAdminSafe()
        {
            // Short-circuits, so the token group walk runs only when the role check fails.
            return IsRunningAsAdminSafe() || _CanBeAdminInteropSafe();
        }
        
        public static bool CanRunAsAdminUserPrincipalSlowSafe()
        {
            // Same shape as CanRunAsAdminSafe, but the fallback queries the directory for the
            // user's groups.
            return IsRunningAsAdminSafe() || _CanBeAdminFromUserPrinicpalSafe();
        }

        public static bool IsUACEnabled()
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System");
                var value = key?.GetValue("EnableLUA");
                // An EnableLUA value of 1 means enabled and any other int means disabled; a
                // missing key, a missing or non-int value, or an exception all count as enabled.
                return value is int i ? i == 1 : true;
            }
            catch
            {
                return true;
            }
        }
        
        // This is very slow changes on the network on big AD instances
        private static bool _CanBeAdminFromUserPrinicpalSafe()
        {
            try
            {
                // GetAuthorizationGroups includes nested memberships, and the result is true if
                // any group SID matches any admin type; a null current principal makes this null
                // == true, which is false.
                return UserPrincipal.Current?.GetAuthorizationGroups().ToArray()?.Any(x =>
                           _adminWellKnownSidTypes.Any(x.Sid.IsWellKnown)) == true;
            }
            catch (InvalidCastException ex) when (ex.Message.Contains("Unable to cast object of type 'System.DirectoryServices.AccountManagement.GroupPrincipal' to type 'System.DirectoryServices.AccountManagement.UserPrincipal'."))
            {
                // Chances are the cause is that the Principal.Sid.ReferenceDomainSid._value was null
                // Because Sid was not set to works, even though it was pulled from a Domain
                return false;
            }
            catch
            {
                // user principal current seems to be broken on Windows 7. "System.InvalidCastException" no matches found but guessing very much that the logic hasn't finished.
                return false;
            }
        }

        // This is very fast
        private static bool _CanBeAdminInteropSafe()
        {
            IntPtr ptrInfo = default;
            try
            {
                var tokenHandle = IntPtr.Zero;
                OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, ref tokenHandle);
                var dwLength = 0;
                // The first call passes no buffer, so it only writes the required size into
                // dwLength; the second fills a buffer of exactly that size.
                GetTokenInformation(tokenHandle, TokenGroups, (IntPtr) 0, 0, ref dwLength);
                ptrInfo = Marshal.AllocHGlobal(dwLength);
                GetTokenInformation(tokenHandle, TokenGroups, ptrInfo, dwLength, ref dwLength);
                // TOKEN_GROUPS starts with the group count, and the array follows at pointer
                // alignment, so the first entry sits IntPtr.Size bytes in: 4 on x86 and 8 on x64.
                var groupCount = Marshal.ReadInt32(ptrInfo);

                var groupAttributesPtr = IntPtr.Add(ptrInfo, IntPtr.Size);
                
                var sidAndAttrsSize = Marshal.SizeOf(typeof(_SID_AND_ATTRIBUTES));
                for (var x = 0; x < groupCount; x++)
                {
                    // Attributes are never read, so a membership marked deny-only in a filtered
                    // UAC token still counts and a non-elevated admin reports true.
                    var saa = (_SID_AND_ATTRIBUTES) Marshal.PtrToStructure(groupAttributesPtr, typeof(_SID_AND_ATTRIBUTES));

                    if (_adminWellKnownSidTypes.Any(adminType => IsWellKnownSid(saa.Sid, (int) adminType)))
                    {
                        return true;
                    }

                    groupAttributesPtr = IntPtr.Add(groupAttributesPtr, sidAndAttrsSize);
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The buffer is freed only if it was allocated, whether the walk returned, found
                // nothing or threw.
                if (ptrInfo != default)
                {
                    Marshal.FreeHGlobal(ptrInfo);
                }
            }
        }
        
        #endregion

        #region sidAtribuetes - WellKnownTypes
        
        /// <summary>
        /// Both current-process group scans match against all four types, while
        /// IsProcessOwnerAdminSafe checks only two of them itself.
        /// </summary>
        private static readonly WellKnownSidType[] _adminWellKnownSidTypes = new []
        {
            WellKnownSidType.AccountAdministratorSid, // DomainName-500 	built-in administrator account on the domain
            WellKnownSidType.AccountDomainAdminsSid, // DomainName-512 	Domain Admins group on the domain containing the machine
            WellKnownSidType.AccountEnterpriseAdminsSid, // RootDomainName-519 	Enterprise Admins group in the forest containing DomainName
            WellKnownSidType.BuiltinAdministratorsSid, // S-1-5-32-544 	Administrators group on the machine
        };

        /// <summary>
        /// Mirrors the native SID_AND_ATTRIBUTES; the IntPtr field makes its size follow process
        /// bitness (8 bytes on x86, 16 on x64 with padding), which the token walk uses as its
        /// stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        #endregion
        
        #region PInvoke - Start
        
        [DllImport("kernel32")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32")]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("advapi32")]
        private static extern bool GetTokenInformation(IntPtr hToken, uint tokenInfoClass, IntPtr TokenInformation, int tokeInfoLength, ref int reqLength);

        [DllImport("advapi32")]
        private static extern bool IsWellKnownSid(IntPtr pSid, int sidType);
        
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private const uint TokenGroups = 2;
        
        private const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
        private const int TOKEN_ASSIGN_PRIMARY   = 0x00000001;
        private const int TOKEN_DUPLICATE        = 0x00000002;
        private const int TOKEN_IMPERSONATE      = 0x00000004;
        private const int TOKEN_QUERY            = 0x00000008;
        private const int TOKEN_QUERY_SOURCE     = 0x00000010;
        private const int TOKEN_ADJUST_GROUPS    = 0x00000040;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const int TOKEN_ADJUST_SESSIONID = 0x00000100;
        private const int TOKEN_ADJUST_DEFAULT   = 0x0000080;
        /// <summary>
        /// ORs every right above, giving 0xF01FF: 0xF0000 plus the low bits 0x1FF.
        /// </summary>
        private const int TOKEN_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED |
                                      TOKEN_ASSIGN_PRIMARY |
                                      TOKEN_DUPLICATE |
                                      TOKEN_IMPERSONATE |
                                      TOKEN_QUERY |
                                      TOKEN_QUERY_SOURCE |
                                      TOKEN_ADJUST_PRIVILEGES |
                                      TOKEN_ADJUST_GROUPS |
                                      TOKEN_ADJUST_SESSIONID |
                                      TOKEN_ADJUST_DEFAULT;

        #endregion

        /// <summary>
        /// Opens the target's token with all-access rights and looks for only the built-in
        /// Administrators group or the administrator account SID. A null process or one that has
        /// exited returns false. Access denial returns resultFromAccessDenied, and any other
        /// exception is handed to fnResultFromException for the answer.
        /// </summary>
        public static bool IsProcessOwnerAdminSafe(Process process, bool resultFromAccessDenied, Func<Exception, bool> fnResultFromException)
        {
            if (process == null)
            {
                return false;
            }

            try
            {
                var tokenHandle = IntPtr.Zero;
                try
                {
                    // The return value is not checked; if opening fails the handle stays zero, the
                    // WindowsIdentity constructor throws ArgumentException, and the general catch
                    // handles it.
                    OpenProcessToken(process.Handle, TOKEN_ALL_ACCESS, ref tokenHandle );
                    var current = new WindowsIdentity(tokenHandle);
                    var idRefCollection = current.Groups?.OfType<SecurityIdentifier>();
                    return idRefCollection?.Any(x =>
                    {
                        return x.IsValidTargetType(typeof(SecurityIdentifier)) &&
                               (x.IsWellKnown(WellKnownSidType.AccountAdministratorSid) ||
                                x.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid));
                    }) == true;
                }
                finally
                {
                    // Runs whether or not the group check succeeded, releasing the token handle
                    // opened above.
                    CloseHandle(tokenHandle);
                }
            }
            catch (InvalidOperationException ex) when (ex.Message.StartsWith("Cannot process request because the process (") && ex.Message.EndsWith(") has exited."))
            {
                return false;
            }
            catch (Win32Exception ex) when (ex.Message.Contains("Access is denied"))
            {
                return resultFromAccessDenied;
            }
            catch (Exception ex)
            {
                return fnResultFromException(ex);
            }
        }
    }
}
