/*
 * Imports company details text from a Details.txt file in a given folder, or falls back to the
 * details already stored in the contact information setting. A found file is read up to a byte
 * limit and checked by the validator, then renamed so it is consumed only once: to the invalid
 * name when rejected, to the saved name when accepted. IO and access errors are logged and also
 * lead to the stored value.
 */
using Telvonex.Core.Logging;
using Services.Components.FileSystem;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Services.Components.ContactInformation.Private
{
    class CompanyDetailsImporter : ICompanyDetailsImporter
    {
        private const string CompanyDetailsFileName = "Details.txt";
        private const string SavedCompanyDetailsFileName = "Details_Saved.txt";
        private const string InvalidCompanyDetailsFileName = "Details_Invalid.txt";

        /// <summary>
        /// This caps the read passed to ReadFileAsync; accepted text is then cut again to
        /// CompanyDetailsMaxLength characters.
        /// </summary>
        private const int MaxBytesToRead = 2200;
        private const int CompanyDetailsMaxLength = 550;
        private readonly IContactInformationSetting contactInformationSetting;
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly IContactInformationValidator contactInformationValidator;

        public CompanyDetailsImporter(IContactInformationSetting contactInformationSetting, IFileSystemOperations fileSystemOperations, IContactInformationValidator contactInformationValidator)
        {
            this.contactInformationSetting = contactInformationSetting;
            this.fileSystemOperations = fileSystemOperations;
            this.contactInformationValidator = contactInformationValidator;
        }

        public async Task<string> GetCompanyDetailsAsync(string folder)
        {
            var detailsFilePath = Path.Combine(folder, CompanyDetailsFileName);
            try
            {
                // With no matching file, FirstOrDefault yields null and control goes straight to
                // the stored value.
                var filePath = fileSystemOperations.EnumerateFiles(folder, CompanyDetailsFileName).FirstOrDefault();
                if (filePath != null)
                {
                    var fileContent = await fileSystemOperations.ReadFileAsync(filePath, MaxBytesToRead);
                    if (string.IsNullOrWhiteSpace(fileContent) || !contactInformationValidator.IsValidContent(fileContent))
                    {
                        // A rejected file is renamed but nothing is returned here, so control
                        // falls through to the stored details.
                        await fileSystemOperations.RenameFileAsync(filePath, InvalidCompanyDetailsFileName);
                    }
                    else
                    {
                        if (fileContent.Length > CompanyDetailsMaxLength)
                        {
                            // Keeps the first 550 characters; for example, 800 characters of
                            // content become characters 0 to 549.
                            fileContent = fileContent.Remove(CompanyDetailsMaxLength);
                        }
                        // If this rename throws an IOException, the content already read is
                        // dropped and the stored details are returned instead.
                        await fileSystemOperations.RenameFileAsync(filePath, SavedCompanyDetailsFileName);
                        Log.Info("Importing company details");
                        return fileContent;
                    }
                }
            }
            catch (IOException)
            {
                Log.Warn("Could not read file {0}", detailsFilePath);
            }
            catch (UnauthorizedAccessException)
            {
                Log.Warn("Could not access file {0}", detailsFilePath);
            }

            Log.Info("No import of company details");

            return contactInformationSetting.Value.ContactInformationDetails;
        }
    }
}
