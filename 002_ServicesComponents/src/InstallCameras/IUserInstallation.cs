namespace Services.Components.InstallCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;
    using Services.Components.Cameras;
    using Services.Components.Credentials;

    /// <summary>
    ///     The members of <see cref="UserInstallation" />.
    /// </summary>
    public interface IUserInstallation
    {
        /// <summary>Install admin.</summary>
        Task InstallAdminAsync(InstallCamera camera, string password);
    }
}
