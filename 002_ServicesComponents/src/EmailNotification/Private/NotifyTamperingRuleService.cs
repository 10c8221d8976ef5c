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
using static Telvonex.Vapix.Parameters.Properties;
using Services.Components.Cameras;
using Services.Components.RecordConfiguration;

namespace Services.Components.EmailNotification.Private
{
    #region Using Directives

    #endregion Using Directives

    /// <summary>
    /// When a camera tampering occurs, the camera will record and send an email.
    /// The main action in the rule that is used is "Send images with fixed filename".
    /// </summary>
    internal class NotifyTamperingRuleService : INotifyTamperingRuleService
    {
        #region Private Fields

        /// <summary>
        /// The placeholder takes the one-based channel, giving one rule per video source, e.g.
        /// index 0 gives "ACC_NotifyTampering1".
        /// </summary>
        private const string TamperingRuleName = "ACC_NotifyTampering{0}";
        private const string Yes = "yes";
        private const string TamperingActionName = "ACC_TamperingAction";
        /// <summary>
        /// The placeholder takes the same one-based channel as the rule name, so the image comes
        /// from the tampered source.
        /// </summary>
        private const string StreamOptions = "&videocodec=jpeg&camera={0}";
        private const string FileName = "tampering_image_%F-%H-%M-%S.jpg";
        private const string Channel = "channel";
        private const int ImagesPerMail = 1;
        private const int PreDuration = 1;
        private const int PostDuration = 1;
        // Always set maxImages to 1, it is the same restriction as the imagesPerMail. 
        // For some reason this parameter is still required.
        private const int MaxImages = 1;
        private const int QualityOfService = 0;
        private const int MaxSequenceNumber = 1;

        private readonly IActionRuleService actionRuleService;
        private readonly IParamClient paramClient;
        private readonly IActionRuleClient actionRuleClient;

        private readonly string[] parameterList =
            {
                Tampering.Tampering
            };

        /// <summary>
        /// The condition matches the ONVIF VideoSource topic combined with the Telvonex Tampering
        /// subtopic, narrowed by channel in GetEventDescription.
        /// </summary>
        private static readonly string TamperingTopic =
            TopicFilter.Combine(TopicFilter.CreateOnvif("VideoSource"),
                TopicFilter.CreateTelvonex("Tampering"));

        #endregion //Private Fields
        #region Constructors
        /// <summary>
        /// Component constructor
        /// </summary>
        public NotifyTamperingRuleService(
            IActionRuleService actionRuleService,
            IParamClient paramClient,
            IActionRuleClient actionRuleClient)
        {
            this.actionRuleService = actionRuleService;
            this.paramClient = paramClient;
            this.actionRuleClient = actionRuleClient;
        }

        #endregion //Constructors

        #region INotifyTamperingRuleService

        /// <summary>
        /// Removal relies on this producing the same name as UpdateTamperingRuleAsync for the same
        /// camera.
        /// </summary>
        public string GetTamperingActionRuleName(Camera camera)
        {
            // VideoSourceIndex is zero-based while camera channels start at 1.
            var channel = camera.VideoSourceIndex + 1;
            return string.Format(CultureInfo.InvariantCulture, TamperingRuleName, channel);
        }

        /// <summary>
        /// Enable or disable the client's tampering Rule to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="recipient">the recipient to which the rule will be sent</param>
        /// <param name="isEnabled">if true, the rule will be enabled</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        public Task UpdateTamperingRuleAsync(Camera camera, SmtpExtended recipient, bool isEnabled,
                CancellationToken ct)
        {
            // The same channel feeds the stream option, the event filter and the rule name, so all
            // three must stay in step.
            var channel = camera.VideoSourceIndex + 1;
            var streamOption = string.Format(CultureInfo.InvariantCulture, StreamOptions, channel);

            var actions = new SendImagesFixed(recipient, TamperingActionName, ImagesPerMail, PreDuration,
                            PostDuration, FileName, QualityOfService, MaxSequenceNumber, streamOption, MaxImages);

            var eventDescription = GetEventDescription(channel);
            var actionRules = new List<ActionRule>
            {
                new ActionRule(GetTamperingActionRuleName(camera), isEnabled, actions,
                               conditionEvents: eventDescription)
            };
            // Enabling and disabling both go through the same update, so a disabled rule stays on
            // the camera until it is removed.
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            return actionRuleService.UpdateActionRulesAsync(device, actionRules, ct);
        }

        public async Task<bool> IsTamperingSupportedAsync(VapixDevice device,
                CancellationToken ct)
        {
            // Unlike the storage check, support here is read from a camera parameter rather than
            // the event list.
            Parameter.RequiresNotNull(device);
            var parameter = await paramClient.GetParametersAsync(device, parameterList, ct);
            // Support is true only for the exact lowercase value "yes"; any other value, including
            // "Yes", reads as unsupported.
            return (parameter[Tampering.Tampering] == Yes);
        }

        private static EventDescription GetEventDescription(int channel)
        {
            // The event is filtered on the "channel" field so a rule only fires for its own video
            // source.
            var condition = MessageFilter.Create(Channel,
                                                 channel.ToString(CultureInfo.InvariantCulture));

            return new EventDescription(TamperingTopic, condition);
        }

        /// <summary>
        /// Remove client tampering Rules to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>EmailNotificationResult</returns>
        public async Task<EmailNotificationResult> RemoveTamperingRuleAsync(Camera camera,
                CancellationToken ct)
        {
            try
            {
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
                // Only this camera's channel rule is removed; rules for other channels on the same
                // device stay in place.
                var filterNames = new List<string> {GetTamperingActionRuleName(camera)};
                var actionRules = await actionRuleService.ListActionRulesFilterOnNameAsync(device,
                    filterNames, ct);
                foreach (var actionRule in actionRules)
                {
                    await actionRuleClient.RemoveActionRuleAsync(device, actionRule, ct);
                }
                return new EmailNotificationResult(camera.Name, true);
            }
            catch (VapixException e)
            {
                // Only VapixException is caught; cancellation and other failures still reach the
                // caller.
                Log.Warn("The tampering rule on {0} could not be removed: {1}",
                                camera.Address, e);
                return new EmailNotificationResult(camera.Name, false);
            }
        }

        #endregion //INotifyTamperingRuleService
    }
}
