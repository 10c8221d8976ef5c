namespace Services.Components.RemoteAccess
{
    using System;

    using Telvonex.Core.Contracts;

    using Services.Components.Cameras;
    using Services.Components.LogInLogOut;

    /// <summary>
    ///     Tells remote access addresses from the cameras' own.
    /// </summary>
    public interface IRemoteAccessInformationService
    {
        /// <summary>Tells whether the address is a remote access host name.</summary>
        bool IsRemote(string address);

        /// <summary>Tells whether the camera is reached through remote access.</summary>
        bool IsRemote(Camera camera);
    }

    /// <summary>
    ///     An address is remote when it lies in the remote access domain.
    /// </summary>
    internal class RemoteAccessInformationService : IRemoteAccessInformationService
    {
        #region Dependencies

        private readonly IRemoteAccessTopLevelDomainNameSetting domainNameSetting;

        #endregion

        public RemoteAccessInformationService(IRemoteAccessTopLevelDomainNameSetting domainNameSetting)
        {
            Parameter.RequiresNotNull(domainNameSetting, "domainNameSetting");
            this.domainNameSetting = domainNameSetting;
        }

        public bool IsRemote(string address)
        {
            return address != null && address.EndsWith("." + this.domainNameSetting.Value, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsRemote(Camera camera)
        {
            Parameter.RequiresNotNull(camera, "camera");
            return this.IsRemote(camera.Address);
        }
    }
}
