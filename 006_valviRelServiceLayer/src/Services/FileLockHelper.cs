/*
 * Finds which processes hold a file open, using the Windows Restart Manager API. A session is
 * started with a random key and the single file is registered. RmGetList is then called twice:
 * first with no buffer to learn how many processes are involved, then with a buffer of that size.
 * The returned process ids become Process objects, and the session is closed in a finally block
 * whatever happens. The public wrapper turns any failure into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public static class FileLockHelper
    {
        /// <summary>
        /// Values and buffer lengths matching the native Restart Manager definitions; the name
        /// fields below add one for the terminating null character.
        /// </summary>
        private const Int32 RmRebootReasonNone = 0;
	    private const Int32 CCH_RM_MAX_APP_NAME = 255;
	    private const Int32 CCH_RM_MAX_SVC_NAME = 63;

	    private enum RM_APP_TYPE : Int32
        {
            RmUnknownApp = 0,
            RmMainWindow = 1,
            RmOtherWindow = 2,
            RmService = 3,
            RmExplorer = 4,
            RmConsole = 5,
            RmCritical = 1000
        }

        /// <summary>
        /// Sequential layout so the struct matches the native memory layout field for field;
        /// changing field order or types breaks marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public Int32 dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }


        [DllImport(@"rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 RmRegisterResources(UInt32 pSessionHandle,
                                                        UInt32 nFiles,
                                                        String[] rgsFilenames,
                                                        UInt32 nApplications,
                                                        [In] RM_UNIQUE_PROCESS[] rgApplications,
                                                        UInt32 nServices,
                                                        String[] rgsServiceNames);

        [DllImport(@"rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RmStartSession(out UInt32 pSessionHandle,
                                                   Int32 dwSessionFlags,
                                                   String strSessionKey);

        /// <summary>
        /// Unicode charset so the fixed-length name fields marshal as wide-character strings of 256
        /// and 64 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public String strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public String strServiceShortName;

            public RM_APP_TYPE ApplicationType;
            public UInt32 AppStatus;
            public UInt32 TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean bRestartable;
        }


        [DllImport(@"rstrtmgr.dll")]
        private static extern Int32 RmEndSession(UInt32 pSessionHandle);

        [DllImport(@"rstrtmgr.dll")]
        private static extern Int32 RmGetList(UInt32 dwSessionHandle,
                                      out UInt32 pnProcInfoNeeded,
                                      ref UInt32 pnProcInfo,
                                      [In, Out] RM_PROCESS_INFO[] rgAffectedApps,
                                      ref UInt32 lpdwRebootReasons);
        
        /// <summary>
        /// Returns an empty list, never null, when the lookup throws.
        /// </summary>
        public static ImmutableList<Process> WhoIsLockingSafe(String path)
        {
            var processes = PerformSafe.PerformNoLog(() =>_WhoIsLocking(path));
            return processes ?? ImmutableList<Process>.Empty;
        }

        private static ImmutableList<Process> _WhoIsLocking(String path)
        {
            // A new GUID per call gives each lookup its own session key.
            var key = Guid.NewGuid().ToString();
            var processes = new List<Process>();

            // Restart Manager functions return 0 on success; anything else aborts before a session
            // handle has to be ended.
            var res = RmStartSession(out var handle, 0, key);
            if (res != 0)
            {
                throw new Exception("Could not begin restart session.  Unable to determine file locker.");
            }

            try
            {
                var pnProcInfoNeeded = 0U;
                var pnProcInfo = 0U;
                var lpdwRebootReasons = (UInt32)RmRebootReasonNone;
                var resources = new[] { path }; // Just checking on one resource.

                // Registers one file and no applications or services, so only lockers of this path
                // are listed.
                res = RmRegisterResources(handle, (UInt32)resources.Length, resources, 0, null, 0, null);

                if (res != 0)
                {
                    throw new Exception("Could not register resource.");
                }

                //Note: there's a race condition here -- the first call to RmGetList() returns
                //      the total number of process. However, when we call RmGetList() again to get
                //      the actual processes this number may have increased.
                res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, null, ref lpdwRebootReasons);

                // When nothing holds the file, the first call returns 0 with no buffer needed and
                // the list stays empty.
                if (res == 0x000000EA) //More data is available
                {
                    // Create an array to store the process results
                    var processInfo = new RM_PROCESS_INFO[(Int32)pnProcInfoNeeded];
                    // On input pnProcInfo gives the buffer capacity; on return it holds how many
                    // entries were filled in, which bounds the loop below.
                    pnProcInfo = (UInt32)processInfo.Length;

                    // Get the list
                    res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons);

                    // If more lockers appeared since the count was taken, this call does not
                    // return 0, so the exception is thrown and the safe wrapper yields an empty
                    // list.
                    if (res != 0)
                    {
                        throw new Exception("Could not list processes locking resource.");
                    }
                    processes = new List<Process>((Int32)pnProcInfo);
                    for (var i = 0; i < pnProcInfo; i++)
                    {
                        try
                        {
                            // GetProcessById throws ArgumentException when the process has already
                            // exited; such entries are skipped.
                            var process = Process.GetProcessById(processInfo[i].Process.dwProcessId);
                            processes.Add(process);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                else if (res != 0)
                {
                    throw new Exception("Could not list processes locking resource. Failed to get size of result.");
                }
            }
            finally
            {
                // Runs on success and on every exception above, so the session is always ended
                // once started.
                RmEndSession(handle);
            }

            // Drops any null entries and returns an immutable copy.
            return processes.FilterNotNullImmutableList();
         }
    }
}
