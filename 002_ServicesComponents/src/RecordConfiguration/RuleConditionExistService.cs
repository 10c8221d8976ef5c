using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Vapix.ActionRules;
using Telvonex.Vapix.ActionRules.Events;

namespace Services.Components.RecordConfiguration
{
    /// <summary> Checks if specific rule conditions exist on device. </summary>
    public class RuleConditionExistService : IRuleConditionExistService
    {
        /// <summary> Check if storage event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage event is available.</returns>
        public bool SupportsStorageAvailableEvent(IEnumerable<Topic> availableConditions)
        {
            Parameter.RequiresNotNull(availableConditions, "availableConditions");
            return IsEventSupported(
                availableConditions,
                new TopicData(Namespace.Onvif, "Storage"),
                new TopicData(Namespace.Telvonex, "Status"),
                new TopicData(Namespace.Telvonex, "Available")
            );
        }

        /// <summary> Check if storage full event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage full event is available.</returns>
        public bool SupportsStorageFullEvent(IEnumerable<Topic> availableConditions)
        {
            Parameter.RequiresNotNull(availableConditions, "availableConditions");
            return IsEventSupported(
                availableConditions,
                new TopicData(Namespace.Onvif, "Storage"),
                new TopicData(Namespace.Telvonex, "Status"),
                new TopicData(Namespace.Telvonex, "Full")
            );
        }

        /// <summary> Check if storage locked event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage locked event is available.</returns>
        public bool SupportsStorageLockedEvent(IEnumerable<Topic> availableConditions)
        {
            Parameter.RequiresNotNull(availableConditions, "availableConditions");
            return IsEventSupported(
                availableConditions,
                new TopicData(Namespace.Onvif, "Storage"),
                new TopicData(Namespace.Telvonex, "Status"),
                new TopicData(Namespace.Telvonex, "Locked")
            );
        }

        /// <summary> Check if storage disruption event is available. </summary>
        /// <param name="availableConditions">Available conditions.</param>
        /// <returns>True if storage disruption event is available.</returns>
        public bool SupportsStorageDisruptionEvent(IEnumerable<Topic> availableConditions)
        {
            // Disruption sits two levels deep under an Telvonex Storage topic. The other storage
            // events sit three levels deep under an Onvif Storage topic.
            Parameter.RequiresNotNull(availableConditions, "availableConditions");
            return IsEventSupported(
                availableConditions,
                new TopicData(Namespace.Telvonex, "Storage"),
                new TopicData(Namespace.Telvonex, "Disruption")
            );
        }

        /// <summary>
        /// Walks the topic tree one level per desired topic. The first entry is matched among the
        /// given topics, and the rest are matched among that topic's subtopics. For example,
        /// Storage, Status, Full needs Storage at the top, Status under it and Full under Status.
        /// </summary>
        private static bool IsEventSupported(IEnumerable<Topic> availableConditions, params TopicData[] desiredConditionTopics)
        {
            TopicData desiredTopic = desiredConditionTopics.FirstOrDefault();
            // When every desired topic has been matched, the path exists. This also makes a call
            // with no desired topics return true.
            if (desiredTopic == null)
            {
                return true;
            }

            // Only the first topic with a matching name and namespace is followed. A second topic
            // with the same name and namespace is never searched.
            Topic topic = availableConditions.FirstOrDefault(t => IsTopicMatch(t, desiredTopic));

            if (topic == null)
            {
                // A missing level ends the walk. A deeper topic with the right name but the wrong
                // parent does not count.
                return false;
            }

            // Each step copies the remaining desired topics into a new array, so depth equals the
            // number of topics given.
            return IsEventSupported(topic.Subtopics, desiredConditionTopics.Skip(1).ToArray());
        }

        private static bool IsTopicMatch(Topic t1, TopicData t2)
        {
            // Both name and namespace must match, so Onvif Storage and Telvonex Storage are different
            // topics.
            return t1.Name == t2.Name && t1.Namespace == t2.Namespace;
        }

        /// <summary>
        /// Describes one level of the path to look for. It is immutable once built.
        /// </summary>
        private class TopicData
        {
            internal TopicData(Namespace topicNamespace, string topicName)
            {
                this.Namespace = topicNamespace;
                this.Name = topicName;
            }

            internal Namespace Namespace { get; private set; }
            internal string Name { get; private set; }
        }
    }
}
