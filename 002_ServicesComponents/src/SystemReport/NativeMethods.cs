namespace Services.Components.SystemReport
{
    using System;
    using System.Runtime.InteropServices;

    using Telvonex.Core.Logging;

    /// <summary>
    /// The advapi32 event log calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Opens an event log; gives <see cref="IntPtr.Zero"/> when it cannot be opened, also
        /// where the host has no Windows event log (no advapi32).
        /// </summary>
        /// <param name="uncServerName">The server, or null for the local machine.</param>
        /// <param name="sourceName">The log's name, such as "Application".</param>
        public static IntPtr OpenEventLog(string uncServerName, string sourceName)
        {
            try
            {
                return OpenEventLogW(uncServerName, sourceName);
            }
            catch (DllNotFoundException e)
            {
                Log.Warn("No event log on this host: {0}", e.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Saves the opened event log to a file that must not exist yet.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "BackupEventLogW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BackupEventLog(IntPtr eventLog, string backupFileName);

        /// <summary>
        /// Closes a handle from <see cref="OpenEventLog"/>.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseEventLog(IntPtr eventLog);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenEventLogW(string uncServerName, string sourceName);
    }
}
