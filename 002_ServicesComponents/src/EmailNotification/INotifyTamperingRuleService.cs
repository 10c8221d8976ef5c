namespace Services.Components.EmailNotification
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Recipients;
    using Telvonex.Vapix.Param;
    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.EmailNotification.Private;

    /// <summary>
    ///     The members of <see cref="NotifyTamperingRuleService" />.
    /// </summary>
    public interface INotifyTamperingRuleService
    {
        /// <summary>
        /// Removal relies on this producing the same name as UpdateTamperingRuleAsync for the same
        /// camera.
        /// </summary>
        string GetTamperingActionRuleName(Camera camera);

        /// <summary>
        /// Enable or disable the client's tampering Rule to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="recipient">the recipient to which the rule will be sent</param>
        /// <param name="isEnabled">if true, the rule will be enabled</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        Task UpdateTamperingRuleAsync(Camera camera, SmtpExtended recipient, bool isEnabled, CancellationToken ct);

        /// <summary>Is tampering supported.</summary>
        Task<bool> IsTamperingSupportedAsync(VapixDevice device, CancellationToken ct);

        /// <summary>
        /// Remove client tampering Rules to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>EmailNotificationResult</returns>
        Task<EmailNotificationResult> RemoveTamperingRuleAsync(Camera camera, CancellationToken ct);
    }
}
