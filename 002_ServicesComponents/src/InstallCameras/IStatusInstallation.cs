namespace Services.Components.InstallCameras
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Events;
    using Core.Components.Settings;
    using Services.Components.InstallCameras.Private;
    using Services.Components.RecordConfiguration;
    using Action = Telvonex.Vapix.ActionRules.Actions.Action;

    /// <summary>
    ///     The members of <see cref="StatusInstallation" />.
    /// </summary>
    public interface IStatusInstallation
    {
        /// <summary>Install status.</summary>
        Task InstallStatusAsync(InstallCamera camera);

        /// <summary>Change status indicator storage.</summary>
        Task ChangeStatusIndicatorStorageAsync(string address, int port, NetworkCredential credentials, string diskId);
    }
}
