namespace Services.Components.InstallCameras
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Core.Net;

    /// <summary>
    ///     The members of <see cref="DnsInstallation" />.
    /// </summary>
    public interface IDnsInstallation
    {
        /// <summary>Install dns.</summary>
        Task InstallDnsAsync(InstallCamera camera);
    }
}
