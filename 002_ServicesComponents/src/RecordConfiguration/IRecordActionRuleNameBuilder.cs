namespace Services.Components.RecordConfiguration
{
    using Telvonex.Core.Contracts;
    using Core.Components.Settings;
    using Services.Components.Cameras;
    using System;

    /// <summary>
    ///     The members of <see cref="RecordActionRuleNameBuilder" />.
    /// </summary>
    public interface IRecordActionRuleNameBuilder
    {
        /// <summary>Get continuous action rule name.</summary>
        string GetContinuousActionRuleName(VapixCamera camera);

        /// <summary>Get continuous action rule name.</summary>
        string GetContinuousActionRuleName(int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice);

        /// <summary>Get motion action rule name.</summary>
        string GetMotionActionRuleName(VapixCamera camera);

        /// <summary>Get motion action rule name.</summary>
        string GetMotionActionRuleName(int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice);

        /// <summary>
        /// Every recording type other than Continuous uses the motion action name.
        /// </summary>
        string GetActionName(RecordingType recordingType);
    }
}
