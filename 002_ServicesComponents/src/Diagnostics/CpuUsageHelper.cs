namespace Services.Components.Diagnostics
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    using Telvonex.Core.Logging;

    /// <summary>
    /// Reads the system's CPU times through kernel32 GetSystemTimes and the process's through
    /// <see cref="Process"/>.
    /// </summary>
    internal class CpuUsageHelper : ICpuUsageHelper
    {
        public SystemTimingInfo GetSystemTimes()
        {
            try
            {
                long idleTime, kernelTime, userTime;
                if (!NativeMethods.GetSystemTimes(out idleTime, out kernelTime, out userTime))
                {
                    Log.Warn("GetSystemTimes failed: {0}", new Win32Exception().Message);
                    return null;
                }

                // Each FILETIME counts 100 ns units, the unit of TimeSpan ticks.
                return new SystemTimingInfo(TimeSpan.FromTicks(idleTime), TimeSpan.FromTicks(kernelTime), TimeSpan.FromTicks(userTime));
            }
            catch (DllNotFoundException e)
            {
                Log.Warn("System CPU times are not available: {0}", e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                Log.Warn("System CPU times are not available: {0}", e.Message);
            }

            return null;
        }

        public ProcessTimingInfo GetCurrentProcessTimeInfo()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return new ProcessTimingInfo(process.StartTime.ToUniversalTime(), null, process.PrivilegedProcessorTime, process.UserProcessorTime);
                }
            }
            catch (InvalidOperationException e)
            {
                Log.Warn("Process CPU times are not available: {0}", e.Message);
            }
            catch (Win32Exception e)
            {
                Log.Warn("Process CPU times are not available: {0}", e.Message);
            }

            return null;
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);
        }
    }
}
