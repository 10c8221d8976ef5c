namespace Services.Components.ContactInformation
{
    using System.Threading.Tasks;

    /// <summary>
    /// Imports the company details from Details.txt.
    /// </summary>
    public interface ICompanyDetailsImporter
    {
        /// <summary>
        /// Gets the details from the folder's Details.txt, then renamed as saved or invalid; the
        /// stored details when there are none.
        /// </summary>
        /// <param name="folder">The base folder.</param>
        Task<string> GetCompanyDetailsAsync(string folder);
    }
}
