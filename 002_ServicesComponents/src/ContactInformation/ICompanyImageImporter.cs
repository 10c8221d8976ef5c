namespace Services.Components.ContactInformation
{
    using System.Threading.Tasks;

    /// <summary>
    /// Imports the company image from Image.*.
    /// </summary>
    public interface ICompanyImageImporter
    {
        /// <summary>
        /// Copies the folder's image into the application data folder and gives its path; the
        /// stored path when there is no valid image.
        /// </summary>
        /// <param name="contactInformationFolder">The base folder.</param>
        Task<string> GetCompanyImageAsync(string contactInformationFolder);
    }
}
