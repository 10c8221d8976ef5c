namespace Services.Components.EmailNotification.Private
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

    /// <summary>
    /// Tests the site's e-mail notification settings by asking cameras to send through the
    /// configured SMTP server, returning one result per camera tried, keyed by camera name.
    /// </summary>
    internal class EmailTestService : IEmailTestService
    {
        /// <summary>
        /// The action rule client.
        /// </summary>
        private readonly IActionRuleClient actionRuleClient;

        /// <summary>
        /// The camera service.
        /// </summary>
        private readonly ICameraService cameraService;

        /// <summary>
        /// The SMTP test client.
        /// </summary>
        private readonly ISmtpTestClient smtpTestClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailTestService"/> class.
        /// </summary>
        /// <param name="actionRuleClient">
        /// The action rule client.
        /// </param>
        /// <param name="smtpTestClient">
        /// The SMTP test client.
        /// </param>
        /// <param name="cameraService">
        /// The camera service.
        /// </param>
        public EmailTestService(IActionRuleClient actionRuleClient, ISmtpTestClient smtpTestClient, ICameraService cameraService)
        {
            this.smtpTestClient = smtpTestClient;
            this.cameraService = cameraService;
            this.actionRuleClient = actionRuleClient;
        }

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
        public async Task<IEnumerable<EmailNotificationResult>> SendTestEmailAsync(
            bool sendFromAllCameras, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            var sendTestEmailTasks = new List<Task<EmailNotificationResult>>();
            if (!sendFromAllCameras)
            {
                sendTestEmailTasks.Add(this.TestSingleCameraAsync(configuration, ct));
            }
            else
            {
                // Send test email from all cameras
                foreach (var camera in this.cameraService.Cameras)
                {
                    // All camera tests start before any is awaited, so they run concurrently
                    // against their cameras and the mail server.
                    sendTestEmailTasks.Add(this.SendEmailCameraTestAsync(camera, configuration, ct));
                }
            }

            // With one camera this holds a single result, which is null when no camera supports
            // e-mail; with all cameras it holds one result per camera in camera order, even for
            // cameras that could not run the test. With no cameras it is empty.
            return await Task.WhenAll(sendTestEmailTasks);
        }

        /// <summary>
        /// The is email supported async.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<bool> IsEmailSupportedAsync(VapixDevice device, CancellationToken ct)
        {
            var actionTemplates = await this.actionRuleClient.GetActionTemplateIdsAsync(device, ct);
            // E-mail support is inferred solely from the presence of the SendImagesFixed action
            // template on the device.
            return actionTemplates.Any(
                c => c.Equals(SendImagesFixed.TemplateId));
        }

        private async Task<EmailNotificationResult> SendEmailCameraTestAsync(Camera camera, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            // A camera that lacks the e-mail action template is reported as failed without
            // contacting the mail server, so a false result does not always mean the SMTP settings
            // are wrong.
            try
            {
                if (!await this.IsEmailSupportedAsync(device, ct))
                {
                    return new EmailNotificationResult(camera.Name, false);
                }
            }
            catch (VapixException ex)
            {
                Log.Warn("email notification test failed for {0} : {1}", camera.Address, ex);
                return new EmailNotificationResult(camera.Name, false);
            }

            return await this.TestSmtpConfigurationAsync(camera, configuration, ct);
        }

        /// <summary>
        /// The test single camera async.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<EmailNotificationResult> TestSingleCameraAsync(EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            // The first camera that supports email is used; no result if there is none
            var camera = await this.FindFirstEmailCompatibleCameraAsync(ct);
            if (camera == null)
            {
                // Callers get a null entry rather than a failure result, because there is no
                // camera name to report.
                return null;
            }

            return await this.TestSmtpConfigurationAsync(camera, configuration, ct);
        }

        /// <summary>
        /// The test smtp configuration async.
        /// </summary>
        /// <param name="camera">The Camera with email capabilities.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="ct">The ct.</param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<EmailNotificationResult> TestSmtpConfigurationAsync(Camera camera, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            try
            {
                // Success means the call returned without throwing; the configuration is converted
                // to SMTP test data for each camera.
                await this.smtpTestClient.TestSmtpConfigurationAsync(device, NotificationDataConverter.GetConfigurationSmtpTestData(configuration), ct);
                return new EmailNotificationResult(camera.Name, true);
            }
            catch (VapixException ex)
            {
                Log.Warn("email notification test failed for {0} : {1}", camera.Address, ex);
                return new EmailNotificationResult(camera.Name, false);
            }
        }

        /// <summary>
        /// The find first email compatible camera async.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<Camera> FindFirstEmailCompatibleCameraAsync(CancellationToken ct)
        {
            // Cameras are probed one after another, not in parallel, so the first supporting
            // camera in service order wins and later cameras are never queried. An exception from
            // any probe ends the search.
            foreach (var camera in this.cameraService.Cameras)
            {
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
                if (await this.IsEmailSupportedAsync(device, ct))
                {
                    return camera;
                }
            }

            return null;
        }
    }
}
