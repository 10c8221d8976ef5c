/*
 * Holds a parsed DNS response as RecordDataReader builds it: the header, the first question and
 * the first answer (either can be null), and the authority and additional lists. All values are
 * set once in the constructor.
 */
using System.Collections;
using System.Collections.Generic;

namespace Core.Components.Srv.Private {
    internal class SrvRecord {
        public SrvRecord(Header header, Question question, Answer answer, IEnumerable<Authority> authorityEntries, IEnumerable<Additional> additionalEntries) {
            this.Header = header;
            this.Question = question;
            this.Answer = answer;
            AuthorityEntries = authorityEntries;
            AdditionalEntries = additionalEntries;
        }

        public Header Header { get; private set; }
        public Question Question { get; private set; }
        public Answer Answer { get; private set; }
        public IEnumerable<Authority> AuthorityEntries { get; private set; }
        public IEnumerable<Additional> AdditionalEntries { get; private set; }
    }
}
