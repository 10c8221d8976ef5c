// Stand-in state of a simulated camera (see SimulatedCameras.cs): its action rules, schedules,
// action templates and event topics.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;
    using Telvonex.Vapix.ActionRules.Events;
    using Telvonex.Vapix.ActionRules.Schedules;

    public partial class SimulatedCamera
    {
        private readonly List<ActionRule> actionRules = new List<ActionRule>();
        private readonly List<Schedule> schedules = new List<Schedule>();
        private int nextActionRuleId = 1;

        /// <summary>Gets or sets the action templates the camera has (all known ones at first).</summary>
        public IList<string> ActionTemplateIds { get; set; } = new List<string>
        {
            RecordToLocalStorage.TemplateId, RecordToLocalStorageUnlimited.TemplateId, LedControl.TemplateId,
            LedControlUnlimited.TemplateId, SendImagesFixed.TemplateId
        };

        /// <summary>Gets or sets the event topics the camera can raise (storage and tampering events at first).</summary>
        public IList<Topic> EventTopics { get; set; } = new List<Topic>
        {
            new Topic(Namespace.Onvif, "Storage", new Topic(Namespace.Telvonex, "Status", new Topic(Namespace.Telvonex, "Available"), new Topic(Namespace.Telvonex, "Full"), new Topic(Namespace.Telvonex, "Locked"))),
            new Topic(Namespace.Telvonex, "Storage", new Topic(Namespace.Telvonex, "Disruption")),
            new Topic(Namespace.Onvif, "VideoSource", new Topic(Namespace.Telvonex, "Tampering"))
        };

        public IList<ActionRule> GetActionRules()
        {
            lock (this.syncRoot)
            {
                return this.actionRules.ToList();
            }
        }

        /// <summary>Adds the rule under a new id; its action must come from one of the camera's templates.</summary>
        public void AddActionRule(ActionRule rule)
        {
            lock (this.syncRoot)
            {
                if (rule.Action == null || !this.ActionTemplateIds.Contains(rule.Action.Template))
                {
                    throw new VapixProtocolException("Unsupported action template");
                }

                if (rule.ScheduleIds != null && rule.ScheduleIds.Any(id => this.schedules.All(s => s.Id != id)))
                {
                    throw new VapixProtocolException("Unknown schedule");
                }

                rule.Id = (this.nextActionRuleId++).ToString(CultureInfo.InvariantCulture);
                this.actionRules.Add(rule);
            }
        }

        public void RemoveActionRule(string id)
        {
            lock (this.syncRoot)
            {
                if (this.actionRules.RemoveAll(r => r.Id == id) == 0)
                {
                    throw new VapixProtocolException("No action rule " + id);
                }
            }
        }

        public IEnumerable<Schedule> GetSchedules()
        {
            lock (this.syncRoot)
            {
                return this.schedules.ToList();
            }
        }

        public string AddSchedule(Schedule schedule)
        {
            lock (this.syncRoot)
            {
                schedule.Id = "schedule" + (this.schedules.Count + this.nextActionRuleId++).ToString(CultureInfo.InvariantCulture);
                this.schedules.Add(schedule);
                return schedule.Id;
            }
        }

        /// <summary>Removes a schedule no rule uses.</summary>
        public void RemoveSchedule(string id)
        {
            lock (this.syncRoot)
            {
                if (this.actionRules.Any(r => r.ScheduleIds != null && r.ScheduleIds.Contains(id)))
                {
                    throw new VapixProtocolException("Schedule in use " + id);
                }

                if (this.schedules.RemoveAll(s => s.Id == id) == 0)
                {
                    throw new VapixProtocolException("No schedule " + id);
                }
            }
        }
    }
}
