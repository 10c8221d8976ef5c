namespace Services.Components.EmailNotification
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Recipients;
    using Services.Components.CameraCapabilities;
    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.EmailNotification.Private;

    /// <summary>
    ///     The members of <see cref="EmailNotificationService" />.
    /// </summary>
    public interface IEmailNotificationService
    {
        /// <summary>List notification configurations.</summary>
        Task<IEnumerable<CameraNotificationConfiguration>> ListNotificationConfigurationsAsync(CancellationToken ct);

        /// <summary>Add or update tampering rules.</summary>
        Task<IEnumerable<EmailNotificationResult>> AddOrUpdateTamperingRulesAsync(bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct);

        /// <summary>Add or update storage disruption rules.</summary>
        Task<IEnumerable<EmailNotificationResult>> AddOrUpdateStorageDisruptionRulesAsync(bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct);

        /// <summary>Remove storage disruption rules.</summary>
        Task<IEnumerable<EmailNotificationResult>> RemoveStorageDisruptionRulesAsync(CancellationToken ct);

        /// <summary>Remove tampering rules.</summary>
        Task<IEnumerable<EmailNotificationResult>> RemoveTamperingRulesAsync(CancellationToken ct);
    }
}
