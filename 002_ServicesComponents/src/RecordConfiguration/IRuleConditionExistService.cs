namespace Services.Components.RecordConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Events;

    /// <summary>
    ///     The members of <see cref="RuleConditionExistService" />.
    /// </summary>
    public interface IRuleConditionExistService
    {
        /// <summary> Check if storage event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage event is available.</returns>
        bool SupportsStorageAvailableEvent(IEnumerable<Topic> availableConditions);

        /// <summary> Check if storage full event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage full event is available.</returns>
        bool SupportsStorageFullEvent(IEnumerable<Topic> availableConditions);

        /// <summary> Check if storage locked event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage locked event is available.</returns>
        bool SupportsStorageLockedEvent(IEnumerable<Topic> availableConditions);

        /// <summary> Check if storage disruption event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage disruption event is available.</returns>
        bool SupportsStorageDisruptionEvent(IEnumerable<Topic> availableConditions);
    }
}
