namespace Core.Components.Srv.Private
{
    /// <summary>
    /// Header read from a DNS server
    /// </summary>
    internal class Header
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Header"/> class
        /// </summary>
        /// <param name="id">Id of the DNS packet using the header</param>
        /// <param name="flags">Flags used in the DNS packet</param>
        /// <param name="nbrOfQuestions">Amount of questions in the DNS packet</param>
        /// <param name="nbrOfAnswers">Amount of answers in the DNS packet</param>
        /// <param name="nbrOfAuthorities">Amount of authorities in the DNS packet</param>
        /// <param name="nbrOfAdditionals">Amount of additionals records in the DNS packet</param>
        public Header(int id, int flags, int nbrOfQuestions, int nbrOfAnswers, int nbrOfAuthorities, int nbrOfAdditionals)
        {
            // The values are kept as they were read from the reply; no counts or flags are checked
            // here.
            this.Id = id;
            this.Flags = flags;
            this.NbrOfQuestions = nbrOfQuestions;
            this.NbrOfAnswers = nbrOfAnswers;
            this.NbrOfAuthorities = nbrOfAuthorities;
            this.NbrOfAdditionals = nbrOfAdditionals;
        }

        /// <summary>
        /// Gets Id of the dns packet using the header
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets flags used in the DNS packet
        /// </summary>
        public int Flags { get; private set; }

        /// <summary>
        /// Gets the amount of questions in the DNS packet
        /// </summary>
        public int NbrOfQuestions { get; private set; }

        /// <summary>
        /// Gets the amount of answers in the DNS packet
        /// </summary>
        public int NbrOfAnswers { get; private set; }

        /// <summary>
        /// Gets the amount of authorities in the DNS packet
        /// </summary>
        public int NbrOfAuthorities { get; private set; }

        /// <summary>
        /// Gets the amount of addtionals records in the DNS packet
        /// </summary>
        public int NbrOfAdditionals { get; private set; }
    }
}
