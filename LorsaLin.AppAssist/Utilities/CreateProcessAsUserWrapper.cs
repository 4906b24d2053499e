/*
 * LaunchChildProcess enumerates the Terminal Services sessions and picks the first session in the
 * Active state whose user token can be queried. It starts the program with CreateProcessAsUser
 * under that token and then polls the child, killing it if it is still running after about five
 * minutes. It closes every native handle it received and frees the session array, then throws if
 * no process was created. Only one launch is attempted per call, and the method blocks the caller
 * until the child ends or is killed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
namespace LorsaLin.AppAssist
{
    /// <summary>
    /// Launches the specified process in the active user's session.
    /// </summary>
    /// <remarks>
    /// Call LaunchChildProcess in place of System.Diagnostics.Process.Start() when the
    /// current process is a Windows Service.
    /// </remarks>
    internal class CreateProcessAsUserWrapper
    {
        #region Interop

        #region Constants

        /// <summary>
        /// Zero as the server handle makes the WTS functions work on the local server.
        /// </summary>
        private const int WTS_CURRENT_SERVER_HANDLE = 0;

        #endregion Constants

        #region Enums
        /// <summary>
        /// Members take the values 0 through 9 in declaration order to match the native
        /// enumeration, so reordering them would change what WTSActive compares against.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        #endregion Enums

        #region Structs
        /// <summary>
        /// The field order and types must follow the native PROCESS_INFORMATION, because
        /// CreateProcessAsUser writes the handles and ids into this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessId;
            public Int32 dwThreadId;
        }

        /// <summary>
        /// Field order and widths follow the native STARTUPINFO. Only cb is set below, so every
        /// other field is passed as zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct STARTUPINFO
        {
            public Int32 cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Describes one element of the array WTSEnumerateSessions allocates. The loop reads each
        /// element by offset using this struct's marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WTS_SESSION_INFO
        {
            public UInt32 SessionID;
            public String pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        #endregion Structs

        #region DLLs

        //http://www.pinvoke.net/default.aspx/wtsapi32.WTSEnumerateSessions
        [DllImport("WTSAPI32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] UInt32 Reserved,
            [MarshalAs(UnmanagedType.U4)] UInt32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref UInt32 pSessionInfoCount);

        //http://www.pinvoke.net/default.aspx/wtsapi32.WTSFreeMemory
        [DllImport("WTSAPI32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        //http://www.pinvoke.net/default.aspx/wtsapi32.WTSQueryUserToken
        [DllImport("WTSAPI32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean WTSQueryUserToken(UInt32 sessionId, out IntPtr Token);

        //http://www.pinvoke.net/default.aspx/advapi32/CreateProcessAsUser.html
        //http://wiki.winehq.org/List_Of_Windows_Messages
        //http://msdn.microsoft.com/en-us/library/ms682425(VS.85).aspx
        [DllImport("ADVAPI32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean CreateProcessAsUser(
            IntPtr hToken,
            String lpApplicationName,
            String lpCommandLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            Boolean bInheritHandles,
            UInt32 dwCreationFlags,
            String lpEnvironment,
            String lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        //http://www.pinvoke.net/default.aspx/kernel32.CloseHandle
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean CloseHandle(IntPtr hHandle);

        #endregion DLLs

        #endregion Interop

        public static void LaunchChildProcess(string childProcName, string arguments)
        {
            Boolean success = false;

            IntPtr ppSessionInfo = IntPtr.Zero;
            UInt32 pSessionInfoCount = 0;

            // Enumerate all TS sessions
            if (WTSEnumerateSessions(
                (IntPtr)WTS_CURRENT_SERVER_HANDLE,
                0,
                1,
                ref ppSessionInfo,
                ref pSessionInfoCount))
            {
                // Go through all TS sessions, looking for active one...
                for (Int32 i = 0; i < pSessionInfoCount; i++)
                {
                    // Element i is read at ppSessionInfo plus i times the struct size, so with a
                    // size of s the third session starts at 2s.
                    WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(
                        ppSessionInfo + i * Marshal.SizeOf(typeof(WTS_SESSION_INFO)),
                        typeof(WTS_SESSION_INFO));

                    // If the current TS session is active...
                    if (si.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        // Query the user token of the session
                        IntPtr hImpersonationToken = IntPtr.Zero;
                        // Sessions whose token cannot be queried are skipped. Once a token is
                        // obtained, the search ends after this one launch attempt, even if
                        // CreateProcessAsUser fails.
                        if (WTSQueryUserToken(si.SessionID, out hImpersonationToken))
                        {
                            PROCESS_INFORMATION procInfo;

                            // The command line repeats the quoted program path before the
                            // arguments, so "C:\x.exe" with "-a" gives "\"C:\x.exe\" -a". The null
                            // environment and directory make the child use the caller's.
                            STARTUPINFO sInfo = new STARTUPINFO();
                            // cb must hold the marshalled size of STARTUPINFO for the call to read
                            // the structure.
                            sInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));

                            // Launch 'ChildProc.exe' under the current user
                            success = CreateProcessAsUser(
                                hImpersonationToken,
                                childProcName,
                                "\"" + childProcName + "\" " + arguments,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                false,
                                0,
                                null,
                                null,
                                ref sInfo,
                                out procInfo);

                            // If 'ChildProc.exe' successfully created then wait on the process handle...
                            if (success)
                            {
                                try
                                {
                                    // The child is found by id among the running processes. If it
                                    // has already exited it is not found and the wait is skipped.
                                    // The empty catch swallows failures from the lookup, the
                                    // polling or Kill, so the handles below are still closed.
                                    var childProcess = Process.GetProcesses().FirstOrDefault(x => x.Id == procInfo.dwProcessId);
                                    if (childProcess != null)
                                    {
                                        // Polls every 50 ms for at most 6001 rounds, which is
                                        // about 300 seconds, and stops early once the child has
                                        // exited.
                                        for (var counter = 0; !childProcess.HasExited && counter <= 6000; counter++)
                                        {
                                            Thread.Sleep(50);
                                        }

                                        if (!childProcess.HasExited)
                                        {
                                            childProcess.Kill();
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                // Both handles in procInfo are closed whether or not the wait
                                // succeeded, and the user token is closed afterwards whatever the
                                // launch result.
                                CloseHandle(procInfo.hThread);
                                CloseHandle(procInfo.hProcess);
                            }

                            CloseHandle(hImpersonationToken);

                            // Done (process running (service console works continually) or terminated)...
                            break;
                        }
                    }
                }

                // Cleanup
                WTSFreeMemory(ppSessionInfo);
            }

            // success stays false when enumeration fails, no active session yields a token, or
            // CreateProcessAsUser fails. The message includes the arguments passed in.
            if (!success)
            {
                throw new ApplicationException("Service Console couldn't be started for " + arguments);
            }
        }
    }
}
