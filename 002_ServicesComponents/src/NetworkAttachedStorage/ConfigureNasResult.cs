namespace Services.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;

    /// <summary>
    /// Class for results of configuration of a NAS device.
    /// </summary>
    public class ConfigureNasResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureNasResult"/> class.
        /// </summary>
        /// <param name="cameraNasUsers">
        /// The camera nas users.
        /// </param>
        /// <param name="nasCommunicationResult">
        /// The nas communication result.
        /// </param>
        public ConfigureNasResult(IEnumerable<CameraNasUser> cameraNasUsers, NasCommunicationResult nasCommunicationResult)
        {
            this.CameraNasUsers = cameraNasUsers;
            this.NasCommunicationResult = nasCommunicationResult;
        }

        /// <summary>
        /// Gets the camera nas users.
        /// </summary>
        public IEnumerable<CameraNasUser> CameraNasUsers { get; private set; }

        /// <summary>
        /// Gets the nas communication result.
        /// </summary>
        public NasCommunicationResult NasCommunicationResult { get; private set; }
    }
}
