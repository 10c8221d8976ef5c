namespace Services.Components.Time
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Extensions;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Parameters = Telvonex.Vapix.Parameters;
    using System.Collections.Specialized;
    using Telvonex.Core;
    using System.Collections.Generic;
    using Services.Components.Time.Private;

    /// <summary>
    ///     The members of <see cref="DeviceNtpService" />.
    /// </summary>
    internal interface IDeviceNtpService
    {
        /// <summary>Get ntp settings.</summary>
        Task<DeviceNtpConfig> GetNtpSettingsAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Set ntp server.</summary>
        Task<bool> SetNtpServerAsync(VapixDevice device, string address, CancellationToken ct);
    }
}
