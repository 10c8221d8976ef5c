namespace Services.Components.ContactInformation
{
    /// <summary>
    /// Checks imported contact information text.
    /// </summary>
    public interface IContactInformationValidator
    {
        /// <summary>
        /// Determines whether the text is valid XML content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>True if contents are valid, otherwise false.</returns>
        bool IsValidContent(string content);
    }
}
