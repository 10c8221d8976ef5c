namespace Core.Components.Srv.Private
{
    /// <summary>
    /// Holds one answer record of a service-location lookup: where the service runs and how to
    /// choose among several.
    /// </summary>
    internal class Answer
    {
        /// <summary>
        /// Priority and weight order candidate targets; port and target name the host and port to
        /// connect to.
        /// </summary>
        public Answer(string domain, int answerType, int answerClass, uint ttl, int responseLength, int priority, int weight, int port, string target)
        {
            Domain = domain;
            AnswerType = answerType;
            AnswerClass = answerClass;
            TTL = ttl;
            ResponseLength = responseLength;
            Priority = priority;
            Weight = weight;
            Port = port;
            Target = target;
        }

        /// <summary>
        /// Gets the Domain.
        /// </summary>
        /// <value>The Domain.</value>
        public string Domain
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Answer Type.
        /// </summary>
        public int AnswerType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Answer Class.
        /// </summary>
        public int AnswerClass
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Time To Live.
        /// </summary>
        public uint TTL
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Response Length.
        /// </summary>
        public int ResponseLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Priority.
        /// </summary>
        public int Priority
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Weight.
        /// </summary>
        public int Weight
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Port Number.
        /// </summary>
        public int Port
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Target.
        /// </summary>
        public string Target
        {
            get;
            private set;
        }
    }
}
