namespace Services.Components.OS
{
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    ///     Opens the desktop file browser.
    /// </summary>
    public interface IExplorer
    {
        /// <summary>Opens the browser rooted at the folder.</summary>
        Task OpenAsync(string path, bool isSilent = false);

        /// <summary>Opens the browser with the file selected.</summary>
        Task OpenAndSelectAsync(string path, bool isSilent = false);
    }

    /// <summary>
    ///     Runs a command off the calling thread.
    /// </summary>
    public interface IShell
    {
        /// <summary>Starts the command with the arguments.</summary>
        Task StartAsync(string command, string arguments = "", ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal);
    }

    /// <summary>
    ///     Starts a process.
    /// </summary>
    public interface IProcess
    {
        /// <summary>Starts the process without waiting for it.</summary>
        void Start(ProcessStartInfo startInfo);
    }
}
