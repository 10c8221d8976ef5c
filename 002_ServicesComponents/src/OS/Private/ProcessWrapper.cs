/*
 * Starts a process from the given start info and disposes the Process object afterwards, which
 * releases the handle without stopping the started process. A Win32Exception from starting is
 * logged and swallowed, so callers are not told of the failure.
 */
using System.ComponentModel;
using System.Diagnostics;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Services.Components.OS.Private
{
    internal class ProcessWrapper : IProcess
    {
        public void Start(ProcessStartInfo startInfo)
        {
            startInfo.RequiresNotNull("startInfo");

            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                try
                {
                    process.Start();
                }
                catch (Win32Exception exception)
                {
                    Log.Warn("Failed to start process: {0}", exception);
                }
            }
        }
    }
}
