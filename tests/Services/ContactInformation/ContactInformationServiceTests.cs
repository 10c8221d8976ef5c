/*
 * Tests importing contact information from a fixed folder under the user's documents. Text files
 * for the company name and the details, and an image file, are read there. Valid content goes into
 * the contact information setting, and imported or rejected files are renamed with a suffix that
 * marks them. Each test starts from a newly created folder, and the folder is deleted again once
 * the test ends.
 */
namespace Tests.Services.ContactInformation
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    using Autofac;

    using global::Services.Components.ContactInformation;

    using Xunit;

    public class ContactInformationServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TELVONEX Camera Companion - Contact Information");

        public ContactInformationServiceTests()
        {
            // The folder must not exist beforehand, so a folder left over from another run fails
            // the test instead of being mixed into it.
            Assert.False(Directory.Exists(this.folder));
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            // A recursive delete removes the folder with every file the import renamed or created.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void NameDetailsAndImageAreImportedIntoTheSetting()
        {
            // Runs of spaces in the name are reduced to one space on import, as the check below
            // expects.
            File.WriteAllText(Path.Combine(this.folder, "CompanyName.txt"), "Harbour   Security");
            File.WriteAllText(Path.Combine(this.folder, "Details.txt"), "Quay 4, Portville");
            using (var logo = new Bitmap(8, 8))
            {
                logo.Save(Path.Combine(this.folder, "Image.png"), ImageFormat.Png);
            }

            using (var container = Container.BuildWithoutSettings())
            {
                container.Resolve<IContactInformationService>().ImportContactInformationAsync().Wait();
                var imported = container.Resolve<IContactInformationSetting>().Value;
                Assert.Equal("Harbour Security", imported.CompanyName);
                Assert.Equal("Quay 4, Portville", imported.ContactInformationDetails);
                // The picture is copied under a fixed file name. The original image and the
                // company name file are renamed with a _Saved suffix.
                Assert.Equal("ContactInfoPicture.png", Path.GetFileName(imported.PictureFilePath));
                Assert.True(File.Exists(imported.PictureFilePath));
                Assert.True(File.Exists(Path.Combine(this.folder, "CompanyName_Saved.txt")));
                Assert.True(File.Exists(Path.Combine(this.folder, "Image_Saved.png")));
            }
        }

        [Fact]
        public void InvalidDetailsAndAFalseImageAreNotImported()
        {
            File.WriteAllText(Path.Combine(this.folder, "CompanyName.txt"), "Harbour");
            // Details that contain markup are rejected: the file is renamed with an _Invalid
            // suffix and the details stay null.
            File.WriteAllText(Path.Combine(this.folder, "Details.txt"), "<b>Quay 4");
            // A text file with a .png name is not a readable image, so no picture is imported and
            // the file keeps its name.
            File.WriteAllText(Path.Combine(this.folder, "Image.png"), "no picture");

            using (var container = Container.BuildWithoutSettings())
            {
                container.Resolve<IContactInformationService>().ImportContactInformationAsync().Wait();
                var imported = container.Resolve<IContactInformationSetting>().Value;
                Assert.Equal("Harbour", imported.CompanyName);
                Assert.Null(imported.ContactInformationDetails);
                Assert.Null(imported.PictureFilePath);
                Assert.True(File.Exists(Path.Combine(this.folder, "Details_Invalid.txt")));
                Assert.True(File.Exists(Path.Combine(this.folder, "Image.png")));
            }
        }
    }
}
