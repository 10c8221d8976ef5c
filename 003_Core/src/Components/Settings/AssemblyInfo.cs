using System.Diagnostics;

namespace Core.Components.Settings
{
    public class AssemblyInfo
    {
        public AssemblyInfo(FileVersionInfo info) :
            this(info.Comments, 
            info.CompanyName, 
            info.LegalCopyright, 
            info.LegalTrademarks, 
            info.ProductName, 
            CreateVersion(info))
        { }

        public AssemblyInfo(
            string comments,
            string companyName,
            string legalCopyright,
            string legalTrademarks,
            string productName,
            System.Version productVersion
            )
        {
            Comments = comments;
            CompanyName = companyName;
            LegalCopyright = legalCopyright;
            LegalTrademarks = legalTrademarks;
            ProductName = productName;
            ProductVersion = productVersion;
        }

        public string Comments { get; private set; }
        public string CompanyName { get; private set; }
        public string LegalCopyright { get; private set; }
        public string LegalTrademarks { get; private set; }
        public string ProductName { get; private set; }
        public System.Version ProductVersion { get; private set; }

        private static System.Version CreateVersion(FileVersionInfo fileInfo)
        {
            return new System.Version(fileInfo.ProductMajorPart, fileInfo.ProductMinorPart, fileInfo.ProductBuildPart, fileInfo.ProductPrivatePart);
        }
    }
}
