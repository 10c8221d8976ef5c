namespace Core.Components.Srv.Private
{
    /// <summary>
    /// Class representing a question from a DNS server
    /// </summary>
    internal class Question
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Question"/> class.
        /// </summary>
        /// <param name="domain">Sets the domain</param>
        /// <param name="questionType">Sets the question type</param>
        /// <param name="questionClass">Sets the question class</param>
        public Question(string domain, int questionType, int questionClass)
        {
            // The values are stored exactly as given; nothing here checks the domain, type or
            // class.
            this.Domain = domain;
            this.QuestionType = questionType;
            this.QuestionClass = questionClass;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets domain
        /// </summary>
        public string Domain { get; private set; }

        /// <summary>
        /// Gets question type
        /// </summary>
        public int QuestionType { get; private set; }

        /// <summary>
        /// Gets question class
        /// </summary>
        public int QuestionClass { get; private set; }

        #endregion
    }
}
