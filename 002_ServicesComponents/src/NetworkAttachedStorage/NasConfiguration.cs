namespace Services.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;

    using Telvonex.Core.Contracts;

    using CoreNas = Core.Components.NetworkAttachedStorage;

    /// <summary>
    /// The representation of a NAS configuration.
    /// </summary>
    public class NasConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NasConfiguration"/> class.
        /// </summary>
        /// <param name="nasApi">
        /// The NAS API.
        /// </param>
        /// <param name="nasDeviceToken">
        /// The NAS device authentication token.
        /// </param>
        /// <param name="cameraSerialsWithExistingNasUsers">
        /// The camera serial numbers with existing NAS users.
        /// </param>
        /// <param name="cameraNasInfoListToConfigure">
        /// The NAS information to configure for cameras.
        /// </param>
        /// <param name="allUsersBeforeConfiguringNas">
        /// The all users before configuring NAS.
        /// </param>
        /// <param name="usersToAddOrModify">
        /// The users to add or modify.
        /// </param>
        public NasConfiguration(CoreNas.INasApi nasApi, CoreNas.NasDeviceToken nasDeviceToken, IEnumerable<string> cameraSerialsWithExistingNasUsers, IEnumerable<CameraNasInfo> cameraNasInfoListToConfigure, IEnumerable<CoreNas.NasUser> allUsersBeforeConfiguringNas, IEnumerable<CameraNasUser> usersToAddOrModify)
        {
            // Only the API and token are required here; the four collections may be null.
            Parameter.RequiresNotNull(nasApi);
            Parameter.RequiresNotNull(nasDeviceToken);
            this.NasApi = nasApi;
            this.CameraNasInfoListToConfigure = cameraNasInfoListToConfigure;
            this.NasDeviceToken = nasDeviceToken;
            this.CameraSerialsWithExistingNasUsers = cameraSerialsWithExistingNasUsers;
            this.AllUsersBeforeConfiguringNas = allUsersBeforeConfiguringNas;
            this.UsersToAddOrModify = usersToAddOrModify;
            // This constructor always represents a successful NAS contact.
            this.NasCommunicationResult = NasCommunicationResult.Ok;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NasConfiguration"/> class.
        /// </summary>
        /// <param name="nasCommunicationResult">
        /// The NAS communication result.
        /// </param>
        public NasConfiguration(NasCommunicationResult nasCommunicationResult)
        {
            this.NasCommunicationResult = nasCommunicationResult;
        }

        /// <summary>
        /// Gets the NAS API to use to communicate with the NAS.
        /// </summary>
        public CoreNas.INasApi NasApi { get; private set; }

        /// <summary>
        /// Gets the NAS device authentication token.
        /// </summary>
        public CoreNas.NasDeviceToken NasDeviceToken { get; private set; }

        /// <summary>
        /// Gets the camera serial numbers with existing NAS users.
        /// </summary>
        public IEnumerable<string> CameraSerialsWithExistingNasUsers { get; private set; }

        /// <summary>
        /// Gets the NAS information to configure for cameras.
        /// </summary>
        public IEnumerable<CameraNasInfo> CameraNasInfoListToConfigure { get; private set; }

        /// <summary>
        /// Gets all users before configuring NAS.
        /// </summary>
        public IEnumerable<CoreNas.NasUser> AllUsersBeforeConfiguringNas { get; private set; }

        /// <summary>
        /// Gets the users to add or modify.
        /// </summary>
        public IEnumerable<CameraNasUser> UsersToAddOrModify { get; private set; }

        /// <summary>
        /// Gets the result of the communication attempt with the NAS.
        /// </summary>
        public NasCommunicationResult NasCommunicationResult { get; private set; }
    }
}
