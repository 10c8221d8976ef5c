namespace Services.Components.EmailNotification
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Recipients;
    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.EmailNotification.Private;

    /// <summary>
    ///     The members of <see cref="NotifyDisruptionRuleService" />.
    /// </summary>
    public interface INotifyDisruptionRuleService
    {
        /// <summary>
        /// Enable or disable StorageDisruption Rule to camera
        /// </summary>
        /// <param name="diskId">the disk to watch for disruptions</param>
        /// <param name="device">the camera device</param>
        /// <param name="recipient">the recipient to which the rule will be sent</param>
        /// <param name="isEnabled">if true, the rule will be enabled</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        Task UpdateStorageDisruptionRuleAsync(string diskId, VapixDevice device, SmtpExtended recipient, bool isEnabled, CancellationToken ct);

        /// <summary>Is storage disruption supported.</summary>
        Task<bool> IsStorageDisruptionSupportedAsync(VapixDevice device, CancellationToken ct);

        /// <summary>
        /// Remove StorageDisruption Rule to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>EmailNotificationResult</returns>
        Task<EmailNotificationResult> RemoveStorageDisruptionRuleAsync(Camera camera, CancellationToken ct);
    }
}
