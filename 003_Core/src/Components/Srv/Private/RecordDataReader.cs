/*
 * Parses a raw DNS response into an SrvRecord by reading fields one after another from a single
 * DataReader. The header's six 16-bit values come first, and the four counts it exposes decide how
 * many question, answer, authority and additional entries are read next. Every section reads from
 * the same reader, so the sections must be read in this order, and each field in its place.
 * Reordering or skipping a read shifts every later field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Telvonex.Core.Contracts;

namespace Core.Components.Srv.Private {
    internal class RecordDataReader : IRecordDataReader {
        public SrvRecord ParseData(IEnumerable<byte> recordData) {
            Parameter.RequiresNotNull(recordData, nameof(recordData));

            // Turns the sequence into a byte array once, so DataReader works over a fixed array.
            var dataReader = new DataReader(recordData.ToArray());

            var recordResult = CreateHeader(dataReader);
            var question = CreateQuestion(recordResult.NbrOfQuestions, dataReader);
            var answerResult = CreateAnswer(recordResult.NbrOfAnswers, dataReader);
            var authorityEntries = CreateAuthoritySection(recordResult.NbrOfAuthorities, dataReader);
            var additionalEntries = CreateAdditionalSection(recordResult.NbrOfAdditionals, dataReader);
            return new SrvRecord(recordResult, question, answerResult, authorityEntries, additionalEntries);
        }

        private static Header CreateHeader(DataReader dataReader) {
            return new Header(dataReader.ReadUInt16(), dataReader.ReadUInt16(), dataReader.ReadUInt16(),
                dataReader.ReadUInt16(), dataReader.ReadUInt16(), dataReader.ReadUInt16());
        }

        /// <summary>
        /// Every question is read so the reader moves past the question section. Only the first is
        /// returned, and the result is null when the count is zero.
        /// </summary>
        private static Question CreateQuestion(int nbrOfQuestions, DataReader dataReader) {
            var questions = new List<Question>();
            for (var question = 0; question < nbrOfQuestions; question++) {
                questions.Add(new Question(dataReader.ReadDomainName(), dataReader.ReadUInt16(), dataReader.ReadUInt16()));
            }

            return questions.FirstOrDefault();
        }

        private static Answer CreateAnswer(int nbrOfAnswers, DataReader dataReader) {
            var answers = new List<Answer>();
            for (var answer = 0; answer < nbrOfAnswers; answer++) {
                // Fields are read in the order of an SRV answer: owner name, type, class, 32-bit
                // TTL, data length, then priority, weight, port and the target domain name.
                answers.Add(new Answer(dataReader.ReadDomainName(), dataReader.ReadUInt16(), dataReader.ReadUInt16(),
                    dataReader.ReadUInt32(), dataReader.ReadUInt16(), dataReader.ReadUInt16(), dataReader.ReadUInt16(),
                    dataReader.ReadUInt16(), dataReader.ReadDomainName()));
            }

            // As with questions, later answers are consumed but dropped. The result is null when
            // there are none.
            return answers.FirstOrDefault();
        }

        private static IEnumerable<Authority> CreateAuthoritySection(int nbrOfAuthorities, DataReader dataReader) {
            var authorityEntries = new List<Authority>();
            for (var authorityIndex = 0; authorityIndex < nbrOfAuthorities; authorityIndex++) {
                // Each authority entry is read as name, type, class, TTL, length and a domain name
                // as its data.
                authorityEntries.Add(new Authority(dataReader.ReadDomainName(), dataReader.ReadUInt16(),
                    dataReader.ReadUInt16(), dataReader.ReadUInt32(), dataReader.ReadUInt16(), dataReader.ReadDomainName()));
            }

            return authorityEntries;
        }

        private static IEnumerable<Additional> CreateAdditionalSection(int nbrOfAdditionals, DataReader dataReader) {
            var additionalEntries = new List<Additional>();
            for (var additional = 0; additional < nbrOfAdditionals; additional++) {
                // Each additional entry's data is read by its declared length; only IPv4 and IPv6
                // address records are kept.
                var name = dataReader.ReadDomainName();
                var type = dataReader.ReadUInt16();
                var recordClass = dataReader.ReadUInt16();
                var ttl = dataReader.ReadUInt32();
                var dataLength = dataReader.ReadUInt16();
                var data = dataReader.ReadBytes(dataLength);
                // For example, an entry with 6 bytes of data is dropped here. Its bytes were still
                // read by the declared length, so the next entry starts in the right place.
                if (data.Length == 4 || data.Length == 16) {
                    additionalEntries.Add(new Additional(name, type, recordClass, ttl, dataLength, new IPAddress(data)));
                }
            }

            return additionalEntries;
        }
    }
}
