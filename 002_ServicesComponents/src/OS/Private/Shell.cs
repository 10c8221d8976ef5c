/*
 * Runs a command with its arguments and window style by building a ProcessStartInfo and handing it
 * to a process object obtained from the injected provider. All of this runs inside a long-running
 * task, so the caller gets a Task instead of blocking.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Threading;

namespace Services.Components.OS.Private
{
    internal class Shell : IShell
    {
        internal const string DefaultArguments = "";
        private readonly System.Func<IProcess> processProvider;

        public Shell(System.Func<IProcess> processProvider)
        {
            processProvider.RequiresNotNull("processProvider");
            this.processProvider = processProvider;
        }

        public Task StartAsync(string command,
            string arguments = DefaultArguments,
            ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            command.RequiresNotNullOrWhiteSpace("command");
            arguments.RequiresNotNull("arguments");

            return LongRunningTask.Run(() =>
            {
                var startInfo = new ProcessStartInfo(command)
                {
                    Arguments = arguments,
                    WindowStyle = windowStyle
                };

                // The provider is called on every start, so each command gets its own process
                // object.
                var process = processProvider();
                process.Start(startInfo);
            });
        }
    }
}
