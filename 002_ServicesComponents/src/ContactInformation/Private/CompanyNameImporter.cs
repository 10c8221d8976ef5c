/*
 * Reads a company name from a file named "CompanyName.txt" in a given folder, checks it,
 * normalizes it and renames the file to mark it as used or rejected. GetCompanyNameAsync returns
 * the cleaned name on success and an empty string when the file is absent, rejected or unreadable.
 * Validation is delegated to the contact information validator, which requires the text to parse
 * as XML content.
 */
namespace Services.Components.ContactInformation.Private
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using FileSystem;

    /// <summary>
    /// Class used to import company name from usb key.
    /// </summary>
    /// <seealso cref="Services.Components.ContactInformation.ICompanyNameImporter" />
    internal class CompanyNameImporter : ICompanyNameImporter
    {
        private const string CompanyNameFileName = "CompanyName.txt";
        private const string InvalidCompanyNameFileName = "CompanyName_Invalid.txt";
        private const string SavedCompanyNameFileName = "CompanyName_Saved.txt";
        /// <summary>
        /// Read limit passed to the file read, separate from the 64-character cap applied to the
        /// result.
        /// </summary>
        private const int MaxBytesToRead = 256;
        private const int CompanyNameMaxLength = 64;
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly IContactInformationValidator contactInformationValidator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyNameImporter"/> class.
        /// </summary>
        /// <param name="fileSystemOperations">The file system operations.</param>
        /// <param name="contactInformationValidator">The contact information validator.</param>
        public CompanyNameImporter(IFileSystemOperations fileSystemOperations, IContactInformationValidator contactInformationValidator)
        {
            this.fileSystemOperations = fileSystemOperations;
            this.contactInformationValidator = contactInformationValidator;
        }

        /// <summary>
        /// Gets the company name asynchronously.
        /// </summary>
        /// <param name="folder">The base folder.</param>
        /// <returns>The company name.</returns>
        public async Task<string> GetCompanyNameAsync(string folder)
        {
            Parameter.RequiresNotNullOrWhiteSpace(folder, "folder");

            // Used only in the warning messages; the file actually read comes from the
            // enumeration.
            var path = Path.Combine(folder, CompanyNameFileName);
            try
            {
                // Null when the file is absent, which skips straight to the empty-string result.
                var filePath = this.fileSystemOperations.EnumerateFiles(folder, CompanyNameFileName).FirstOrDefault();
                if (filePath != null)
                {
                    var companyName = await this.fileSystemOperations.ReadFileAsync(
                        filePath,
                        MaxBytesToRead);

                    // Rejects blank text, text that is not valid XML content, and text that is
                    // only the UTF-8 byte-order mark character.
                    if (string.IsNullOrWhiteSpace(companyName) ||
                        !this.contactInformationValidator.IsValidContent(companyName) ||
                        (companyName.StartsWith(Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble())) && companyName.Trim().Length == 1))
                    {
                        // Rename to invalid file
                        await this.fileSystemOperations.RenameFileAsync(filePath, InvalidCompanyNameFileName);
                    }
                    else
                    {
                        // Clean up the company name and remove anything with more than one white space
                        companyName = Regex.Replace(companyName, @"\s+", " ");

                        // Cap at max characters
                        if (companyName.Length > CompanyNameMaxLength)
                        {
                            // Keeps the first 64 characters.
                            companyName = companyName.Remove(CompanyNameMaxLength);
                        }

                        // Rename to saved
                        await this.fileSystemOperations.RenameFileAsync(filePath, Path.Combine(folder, SavedCompanyNameFileName));

                        Log.Info("Importing company name");
                        return companyName;
                    }
                }
            }
            catch (IOException)
            {
                // IO and access errors are logged and end in the empty-string result.
                Log.Warn("Could not read file {0}", path);
            }
            catch (System.UnauthorizedAccessException)
            {
                Log.Warn("Could not access file {0}", path);
            }

            Log.Info("No import of company name");
            return string.Empty;
        }
    }
}
