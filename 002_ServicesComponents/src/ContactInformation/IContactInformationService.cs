namespace Services.Components.ContactInformation
{
    using System.Threading.Tasks;

    /// <summary>
    /// Imports the installer's contact information.
    /// </summary>
    public interface IContactInformationService
    {
        /// <summary>
        /// Imports company name, details and image from the folder "TELVONEX Camera Companion -
        /// Contact Information" in My Documents into <see cref="IContactInformationSetting"/>; a
        /// folder without a valid company name changes nothing.
        /// </summary>
        Task ImportContactInformationAsync();
    }
}
