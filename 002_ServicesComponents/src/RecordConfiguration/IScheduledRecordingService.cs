namespace Services.Components.RecordConfiguration
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Telvonex.Vapix.ActionRules;

    using Services.Components.Cameras;
    using Services.Components.MotionDetection.Vmd;

    /// <summary>
    ///     Turns a video source's recording rules into record configurations and back.
    /// </summary>
    public interface IScheduledRecordingService
    {
        /// <summary>Reads the continuous and motion recording rules of the video source.</summary>
        IEnumerable<ScheduledRecordConfiguration> ParseActionRulesToRecordConfigurations(IEnumerable<ActionRule> actionRules, int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice);

        /// <summary>Writes the configuration's recording rule (replacing the rule of the same name) and refreshes the low stream rule.</summary>
        Task SetScheduledRecordConfigurationAsync(VapixCamera camera, ScheduledRecordConfiguration configuration, MotionDetectionWindow motionDetectionWindow, bool isStorageUpdated);

        /// <summary>Writes the parameters' configuration, then switches the low stream rule when that changed.</summary>
        Task SetScheduledRecordConfigurationAsync(ScheduledRecordParameters parameters);
    }
}
