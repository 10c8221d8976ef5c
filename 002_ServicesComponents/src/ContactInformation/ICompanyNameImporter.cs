namespace Services.Components.ContactInformation
{
    using System.Threading.Tasks;

    /// <summary>
    /// Imports the company name from CompanyName.txt.
    /// </summary>
    public interface ICompanyNameImporter
    {
        /// <summary>
        /// Gets the company name from the folder's CompanyName.txt, then renamed as saved or
        /// invalid; empty when there is none.
        /// </summary>
        /// <param name="folder">The base folder.</param>
        Task<string> GetCompanyNameAsync(string folder);
    }
}
