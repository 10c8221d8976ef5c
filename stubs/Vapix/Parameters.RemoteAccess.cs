// Stand-in for the camera API's parameter names of the remote-access add-on (Telvonex.Vapix.Parameters).
namespace Telvonex.Vapix.Parameters
{
    /// <summary>
    ///     The remote-access add-on's parameters; they exist once it has run.
    /// </summary>
    public static class RemoteAccess
    {
        /// <summary>"0" while the add-on waits for its one-time setup, "1" once it has it.</summary>
        public const string OneTimeSetup = "RemoteAccess.OneTimeSetup";
    }
}
