// Stand-in for the camera API's action rule client (Telvonex.Vapix.ActionRules), over the simulated
// cameras' rules, schedules, action templates and event topics.
namespace Telvonex.Vapix.ActionRules
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix.ActionRules.Events;
    using Telvonex.Vapix.ActionRules.Schedules;

    /// <summary>
    ///     Lists, adds and removes a camera's action rules and schedules.
    /// </summary>
    public interface IActionRuleClient
    {
        /// <summary>Lists the rules.</summary>
        Task<IList<ActionRule>> ListActionRulesAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Adds a rule; its action template must be one the camera has.</summary>
        Task AddActionRuleAsync(VapixDevice device, ActionRule rule, CancellationToken ct = default(CancellationToken));

        /// <summary>Removes a listed rule.</summary>
        Task RemoveActionRuleAsync(VapixDevice device, ActionRule rule, CancellationToken ct = default(CancellationToken));

        /// <summary>Lists the action templates the camera has.</summary>
        Task<IList<string>> GetActionTemplateIdsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Lists the event topics the camera can raise.</summary>
        Task<IList<Topic>> GetEventDescriptionsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Lists the schedules.</summary>
        Task<IEnumerable<Schedule>> ListSchedulesAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Adds a schedule and gives its id.</summary>
        Task<string> AddScheduleAsync(VapixDevice device, Schedule schedule, CancellationToken ct = default(CancellationToken));

        /// <summary>Removes a schedule.</summary>
        Task RemoveScheduleAsync(VapixDevice device, string scheduleId, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The action rule client over the simulated cameras.
    /// </summary>
    public class ActionRuleClient : IActionRuleClient
    {
        public Task<IList<ActionRule>> ListActionRulesAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetActionRules(), ct);
        }

        public Task AddActionRuleAsync(VapixDevice device, ActionRule rule, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).AddActionRule(rule), ct);
        }

        public Task RemoveActionRuleAsync(VapixDevice device, ActionRule rule, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveActionRule(rule.Id), ct);
        }

        public Task<IList<string>> GetActionTemplateIdsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => (IList<string>)SimulatedCameras.Connect(device).ActionTemplateIds.ToList(), ct);
        }

        public Task<IList<Topic>> GetEventDescriptionsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => (IList<Topic>)SimulatedCameras.Connect(device).EventTopics.ToList(), ct);
        }

        public Task<IEnumerable<Schedule>> ListSchedulesAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetSchedules(), ct);
        }

        public Task<string> AddScheduleAsync(VapixDevice device, Schedule schedule, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).AddSchedule(schedule), ct);
        }

        public Task RemoveScheduleAsync(VapixDevice device, string scheduleId, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveSchedule(scheduleId), ct);
        }
    }
}

namespace Telvonex.Vapix.ActionRules.Schedules
{
    /// <summary>
    ///     A named recurrence (RFC 5545 text) rules can be limited to.
    /// </summary>
    public class Schedule
    {
        public Schedule(string name, string scheduleDefinition)
        {
            this.Name = name;
            this.ScheduleDefinition = scheduleDefinition;
        }

        /// <summary>Gets the id the camera gave the schedule.</summary>
        public string Id { get; internal set; }

        public string Name { get; private set; }

        public string ScheduleDefinition { get; private set; }
    }
}
