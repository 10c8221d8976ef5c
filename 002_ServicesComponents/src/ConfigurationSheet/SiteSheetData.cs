/*
 * Forms the root of a configuration sheet's data. It holds site and product header values and a
 * company logo, all checked and fixed at construction, plus a list of CameraSheetData entries,
 * each carrying its own ConfigurationGroupData items. Callers build the object first and then add
 * camera entries to the list.
 */
namespace Services.Components.ConfigurationSheet
{
    using System.Collections.Generic;
    using System.Drawing;
    using Telvonex.Core.Contracts;

    public class SiteSheetData
    {
        private readonly string siteName;
        private readonly string productName;
        private readonly string productVersion;
        private readonly Image companyLogo;
        private readonly IList<CameraSheetData> sheetData;

        public SiteSheetData(string siteName, string productName, string productVersion, Image companyLogo)
        {
            // Every argument is passed to a contract helper before any field is assigned; the
            // three names go to the not-null-or-white-space check and the logo to the not-null
            // check.
            Parameter.RequiresNotNullOrWhiteSpace(siteName);
            Parameter.RequiresNotNullOrWhiteSpace(productName);
            Parameter.RequiresNotNullOrWhiteSpace(productVersion);
            Parameter.RequiresNotNull(companyLogo);

            this.siteName = siteName;
            this.productName = productName;
            this.productVersion = productVersion;
            this.companyLogo = companyLogo;

            this.sheetData = new List<CameraSheetData>();
        }

        public string ProductName { get { return this.productName; } }
        public string ProductVersion { get { return this.productVersion; } }
        public Image CompanyLogo { get { return this.companyLogo; } }

        public string SiteName { get { return this.siteName; } }

        /// <summary>
        /// Returns the live list, which starts empty, so callers add per-camera entries directly to
        /// it.
        /// </summary>
        public IList<CameraSheetData> SheetData { get { return this.sheetData; } }
    }
}
