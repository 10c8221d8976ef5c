namespace Services.Components.EmailNotification.EmailTest
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.SmtpTest;
    using Services.Components.Cameras;
    using Services.Components.EmailNotification.EmailTest;
    using Services.Components.EmailNotification.Private;

    /// <summary>
    ///     The members of <see cref="EmailTestService" />.
    /// </summary>
    public interface IEmailTestService
    {
        /// <summary>
        /// Sends a test email.
        /// </summary>
        /// <param name="sendFromAllCameras">
        /// A value indicating whether to send from all cameras.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="ct">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Returns a <see cref="Task{T}" /> with the results of the email test.
        /// </returns>
        Task<IEnumerable<EmailNotificationResult>> SendTestEmailAsync(bool sendFromAllCameras, EmailNotificationConfiguration configuration, CancellationToken ct);
    }
}
