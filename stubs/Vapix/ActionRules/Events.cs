// Stand-in for the camera API's event declarations (Telvonex.Vapix.ActionRules.Events): the topic
// tree the camera tells it can raise.
namespace Telvonex.Vapix.ActionRules.Events
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     The namespace a topic belongs to.
    /// </summary>
    public enum Namespace
    {
        Onvif,
        Telvonex
    }

    /// <summary>
    ///     One level of the camera's event topic tree.
    /// </summary>
    public class Topic
    {
        public Topic(Namespace topicNamespace, string name, params Topic[] subtopics)
        {
            this.Namespace = topicNamespace;
            this.Name = name;
            this.Subtopics = subtopics.ToList();
        }

        public Namespace Namespace { get; private set; }

        public string Name { get; private set; }

        public IList<Topic> Subtopics { get; private set; }
    }
}
