namespace Services.Components.ContactInformation.Private
{
    using System.Xml;
    using System.Xml.Linq;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Contact information validator class
    /// </summary>
    /// <seealso cref="Services.Components.ContactInformation.IContactInformationValidator" />
    internal class ContactInformationValidator : IContactInformationValidator
    {
        /// <summary>
        /// The content is wrapped in a single root element so that plain text, or text with several
        /// sibling elements, counts as valid. Unbalanced tags or a bare '&amp;' do not.
        /// </summary>
        private const string RootStart = "<root>";
        private const string RootEnd = "</root>";

        /// <summary>
        /// Determines whether the contact information in the file is valid.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>True if contents are valid, otherwise false.</returns>
        public bool IsValidContent(string content)
        {
            try
            {
                XDocument.Parse(RootStart + content + RootEnd);
            }
            catch (XmlException e)
            {
                // The full content is written to the log at Info level when parsing fails.
                Log.Info("Content is not valid in XML. {0}, {1}", content, e);
                return false;
            }

            return true;
        }
    }
}
