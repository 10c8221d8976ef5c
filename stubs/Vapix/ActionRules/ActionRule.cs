// Stand-in for the camera API's action rules (Telvonex.Vapix.ActionRules): a rule starts an action
// when its events and conditions hold, optionally during schedules.
namespace Telvonex.Vapix.ActionRules
{
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Vapix.ActionRules.Actions;

    /// <summary>
    ///     One action rule on a camera.
    /// </summary>
    public class ActionRule
    {
        public ActionRule(string name, bool isEnabled, Action action, Action failoverAction = null, int? activationTimeout = null, EventDescription startEventDescription = null, IEnumerable<EventDescription> eventConditions = null, IList<string> scheduleIds = null)
        {
            this.Name = name;
            this.IsEnabled = isEnabled;
            this.Action = action;
            this.FailoverAction = failoverAction;
            this.ActivationTimeout = activationTimeout;
            this.StartEventDescription = startEventDescription;
            this.ConditionDescriptions = (eventConditions ?? Enumerable.Empty<EventDescription>()).ToList();
            this.ScheduleIds = scheduleIds;
        }

        /// <summary>A rule with one condition.</summary>
        public ActionRule(string name, bool isEnabled, Action action, EventDescription conditionEvents)
            : this(name, isEnabled, action, eventConditions: new[] { conditionEvents })
        {
        }

        /// <summary>A rule the camera's users cannot change, started by its conditions.</summary>
        public ActionRule(string name, bool isLocked, Action startAction, Action stopAction, int? duration, EventDescription doneActionStartCondition, IEnumerable<EventDescription> startConditions)
            : this(name, true, startAction, stopAction, duration, doneActionStartCondition, eventConditions: startConditions)
        {
            this.IsLocked = isLocked;
        }

        /// <summary>Gets the id the camera gave the rule when it was added.</summary>
        public string Id { get; internal set; }

        public string Name { get; private set; }

        public bool IsEnabled { get; private set; }

        public bool IsLocked { get; private set; }

        public Action Action { get; private set; }

        public Action FailoverAction { get; private set; }

        public int? ActivationTimeout { get; private set; }

        public EventDescription StartEventDescription { get; private set; }

        public IEnumerable<EventDescription> ConditionDescriptions { get; private set; }

        public IList<string> ScheduleIds { get; private set; }
    }

    /// <summary>
    ///     An event a rule waits for: a topic expression and a message filter.
    /// </summary>
    public class EventDescription
    {
        public EventDescription(string topicExpression, string messageContent)
        {
            this.TopicExpression = topicExpression;
            this.MessageContent = messageContent;
        }

        public string TopicExpression { get; private set; }

        public string MessageContent { get; private set; }
    }

    /// <summary>
    ///     Builds topic expressions of the camera's event namespaces.
    /// </summary>
    public static class TopicFilter
    {
        public const string OnvifPrefix = "tns1:";
        public const string TelvonexPrefix = "tnstelvonex:";

        public static string CreateOnvif(string topic)
        {
            return OnvifPrefix + topic;
        }

        public static string CreateTelvonex(string topic)
        {
            return TelvonexPrefix + topic;
        }

        public static string Combine(params string[] topics)
        {
            return string.Join("/", topics);
        }
    }

    /// <summary>
    ///     Builds message filters on the simple items of an event.
    /// </summary>
    public static class MessageFilter
    {
        public static string Create(string name, string value)
        {
            return string.Format("boolean(//SimpleItem[@Name=\"{0}\" and @Value=\"{1}\"])", name, value);
        }

        /// <summary>Joins filters that must all hold.</summary>
        public static string And(params string[] filters)
        {
            return string.Join(" and ", filters);
        }
    }
}
