/*
 * Supplies the action names and action rule names for recording rules from four injected settings:
 * two for continuous recording and two for motion. Action names depend only on the recording type.
 * Rule names may get a one-based source number appended for multi-port devices. The overloads that
 * take a VapixCamera just read its index and port/view flags and pass them to the integer-based
 * versions.
 */
using Telvonex.Core.Contracts;
using Core.Components.Settings;
using Services.Components.Cameras;
using System;

namespace Services.Components.RecordConfiguration
{
    public class RecordActionRuleNameBuilder : IRecordActionRuleNameBuilder
    {
        private readonly IContinuousActionNameSetting continuousActionNameSetting;
        private readonly IMotionActionNameSetting motionActionNameSetting;
        private readonly IMotionActionRuleNameSetting motionActionRuleNameSetting;
        private readonly IContinuousActionRuleNameSetting continuousActionRuleNameSetting;

        public RecordActionRuleNameBuilder(IContinuousActionNameSetting continuousActionNameSetting, IMotionActionNameSetting motionActionNameSetting, IContinuousActionRuleNameSetting continuousActionRuleNameSetting, IMotionActionRuleNameSetting motionActionRuleNameSetting)
        {
            // All four settings are required, because each name is read from a setting's Value at
            // call time, not cached.
            Parameter.RequiresNotNull(continuousActionNameSetting);
            Parameter.RequiresNotNull(motionActionNameSetting);
            Parameter.RequiresNotNull(motionActionRuleNameSetting);
            Parameter.RequiresNotNull(continuousActionRuleNameSetting);

            this.continuousActionNameSetting = continuousActionNameSetting;
            this.motionActionNameSetting = motionActionNameSetting;
            this.continuousActionRuleNameSetting = continuousActionRuleNameSetting;
            this.motionActionRuleNameSetting = motionActionRuleNameSetting;
        }

        /// <summary>
        /// Takes the same path as the three-argument overload, using the camera's own index and
        /// flags.
        /// </summary>
        public string GetContinuousActionRuleName(VapixCamera camera)
        {
            return GetContinuousActionRuleName(camera.VideoSourceIndex, camera.IsMultiplePortDevice, camera.IsMultipleViewDevice);
        }

        public string GetContinuousActionRuleName(int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice)
        {
            return GetAdjustedActionRuleName(videoSourceIndex, isMultiplePortDevice, isMultipleViewDevice, this.continuousActionRuleNameSetting.Value);
        }

        public string GetMotionActionRuleName(VapixCamera camera)
        {
            return GetMotionActionRuleName(camera.VideoSourceIndex, camera.IsMultiplePortDevice, camera.IsMultipleViewDevice);
        }

        public string GetMotionActionRuleName(int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice)
        {
            return GetAdjustedActionRuleName(videoSourceIndex, isMultiplePortDevice, isMultipleViewDevice, this.motionActionRuleNameSetting.Value);
        }

        /// <summary>
        /// Every recording type except Continuous shares the motion action name, including custom
        /// triggers.
        /// </summary>
        public string GetActionName(RecordingType recordingType)
        {
            switch (recordingType)
            {
                case RecordingType.Continuous: return this.continuousActionNameSetting.Value;
                case RecordingType.VideoMotion:
                case RecordingType.PirMotion:
                case RecordingType.CustomTrigger:
                case RecordingType.EnhancedVideoMotion:
                    return this.motionActionNameSetting.Value;
                default:
                    // Only a recording type value outside the five listed cases reaches this
                    // branch.
                    throw new InvalidOperationException("Unknown recording type.");
            }
        }

        /// <summary>
        /// Single-port devices never get a suffix. On a multi-port device that is not multi-view,
        /// index 0 gives name + "1" and index 2 gives name + "3". On a multi-view multi-port
        /// device, index 0 keeps the bare name, while index 2 still gives name + "3".
        /// </summary>
        private static string GetAdjustedActionRuleName(int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice, string name)
        {
            if (isMultiplePortDevice)
            {
                if (!isMultipleViewDevice || videoSourceIndex != 0) //Multiple view devices always have the first video source.
                {
                    // Adding an int to a string appends its decimal digits, turning the zero-based
                    // index into a one-based suffix.
                    name += videoSourceIndex + 1;
                }
            }

            return name;
        }
    }
}
