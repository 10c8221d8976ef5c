/*
 * Imports contact information from a fixed folder inside the user's Personal folder and stores it
 * in the contact information setting. The company name importer runs first and acts as a gate:
 * with no folder or a blank name, nothing else is read and the setting is left unchanged.
 * Otherwise the details and image importers each take the same folder. Their results are combined
 * into one ContactInformationSerializable, which is written in a single assignment.
 */
using Telvonex.Core.Logging;
using Services.Components.FileSystem;
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Services.Components.ContactInformation.Private
{
    class ContactInformationService : IContactInformationService
    {
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly IContactInformationSetting contactInformationSetting;
        private readonly ICompanyNameImporter companyNameImporter;
        private readonly ICompanyDetailsImporter companyDetailsImporter;
        private readonly ICompanyImageImporter companyImageImporter;

        /// <summary>
        /// Computed once per instance from the Personal special folder; this class only checks that
        /// the folder exists and never creates it.
        /// </summary>
        private readonly string contactInformationFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TELVONEX Camera Companion - Contact Information");

        public ContactInformationService(IFileSystemOperations fileSystemOperations,
            IContactInformationSetting contactInformationSetting, ICompanyNameImporter companyNameImporter,
            ICompanyDetailsImporter companyDetailsImporter, ICompanyImageImporter companyImageImporter)
        {
            this.fileSystemOperations = fileSystemOperations;
            this.contactInformationSetting = contactInformationSetting;
            this.companyNameImporter = companyNameImporter;
            this.companyDetailsImporter = companyDetailsImporter;
            this.companyImageImporter = companyImageImporter;
        }

        public async Task ImportContactInformationAsync()
        {
            if (fileSystemOperations.DirectoryExists(contactInformationFolder))
            {
                var companyNameCleaned = await companyNameImporter.GetCompanyNameAsync(contactInformationFolder);
                if (string.IsNullOrWhiteSpace(companyNameCleaned))
                {
                    // Returning here means the details and image importers never run, so the
                    // details importer does not rename Details.txt either.
                    return;
                }

                Log.Info("Importing contact information");

                var detailsCleaned = await companyDetailsImporter.GetCompanyDetailsAsync(contactInformationFolder);
                var pictureFilePathCleaned = await companyImageImporter.GetCompanyImageAsync(contactInformationFolder);

                var contactInformationSerializable = new ContactInformationSerializable() { CompanyName = companyNameCleaned, ContactInformationDetails = detailsCleaned, PictureFilePath = pictureFilePathCleaned };
                try
                {
                    // Only an XmlException from this assignment is caught and logged; any other
                    // exception propagates to the caller.
                    contactInformationSetting.Value = contactInformationSerializable;
                }
                catch (XmlException exception)
                {
                    Log.Error("Could not save contact information to setting. Error: {0}", exception);
                }
            }
        }
    }
}
