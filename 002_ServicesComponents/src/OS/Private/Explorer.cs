/*
 * Opens the Explorer command on a path, either rooted at it or with it selected. It formats the
 * matching argument and starts the command through the injected shell. A Win32Exception from the
 * start is logged as a warning and rethrown unless the caller asks for silence.
 */
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Services.Components.OS.Private
{
    internal class Explorer : IExplorer
    {
        private const string ExplorerCommand = "Explorer";
        private const string OpenArgumentFormat = "/root,{0}";
        private const string SelectArgumentFormat = "/select,{0}";
        private readonly IShell shell;

        public Explorer(IShell shell)
        {
            this.shell = shell;
        }

        public Task OpenAsync(string path, bool isSilent = false)
        {
            path.RequiresNotNullOrWhiteSpace("path");
            return OpenExplorerAsync(path, OpenArgumentFormat, isSilent);
        }

        public Task OpenAndSelectAsync(string path, bool isSilent = false)
        {
            path.RequiresNotNullOrWhiteSpace("path");
            return OpenExplorerAsync(path, SelectArgumentFormat, isSilent);
        }

        private async Task OpenExplorerAsync(string path, string argument, bool isSilent)
        {
            try
            {
                // Double quotes are stripped before the path is wrapped in quotes, so the path
                // C:\my "dir" with the open format becomes /root,"C:\my dir".
                var formattedArgument = string.Format(CultureInfo.InvariantCulture, argument, "\"" + path.Replace("\"", string.Empty) + "\"");
                await shell.StartAsync(ExplorerCommand, formattedArgument);
            }
            catch (Win32Exception exception)
            {
                Log.Warn("Failed to open explorer: {0}", exception);
                // With isSilent set, the failure ends at the log and the task completes normally.
                if (!isSilent)
                {
                    throw;
                }
            }
        }
    }
}
