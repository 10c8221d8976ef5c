namespace Services.Components.RecordConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Events;
    using Services.Components.Cameras;

    /// <summary>
    ///     The members of <see cref="RecordActionRuleBuilder" />.
    /// </summary>
    public interface IRecordActionRuleBuilder
    {
        /// <summary>Create action rule.</summary>
        ActionRule CreateActionRule(VapixCamera device, IEnumerable<Topic> availableConditions, IList<string> supportedActionTemplates, RecordingType recordingType, string diskId, string streamProfileName, bool isEnabled, int preBuffer = 0, int postBuffer = 0, string scheduleId = null, string motionDetectionWindowId = null, IEnumerable<EventDescription> currentConditionDescriptions = null);
    }
}
