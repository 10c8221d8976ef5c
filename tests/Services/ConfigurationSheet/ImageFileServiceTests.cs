/*
 * Saves page images through the image file service and checks the file names, the saved content
 * and the removal of the temporary folder they go to.
 */
namespace Tests.Services.ConfigurationSheet
{
    using System.Drawing;
    using System.IO;
    using System.Linq;

    using Autofac;

    using global::Services.Components.ConfigurationSheet.Composer;

    using Xunit;

    public class ImageFileServiceTests
    {
        [Fact]
        public void ThePagesAreSavedAsNumberedPngFilesInOneTemporaryFolder()
        {
            using (var container = Container.Build())
            using (var first = new Bitmap(20, 10))
            using (var second = new Bitmap(30, 15))
            {
                var service = container.Resolve<IImageFileService>();
                var files = service.SaveImagesAsync(new Image[] { first, second }).Result;
                // The second call goes on with the numbering and gives 3.png, instead of starting
                // again at 1.png.
                files = files.Concat(service.SaveImagesAsync(new Image[] { first }).Result).ToList();

                Assert.Equal(new[] { "1.png", "2.png", "3.png" }, files.Select(Path.GetFileName));
                using (var page = Image.FromFile(files[1]))
                {
                    // The second file holds the second bitmap, 30 pixels wide, so the numbering
                    // follows the input order.
                    Assert.Equal(30, page.Width);
                }

                var folder = Path.GetDirectoryName(files[0]);
                // The container gives back the same instance, so everyone who resolves the service
                // shares the folder and its numbering.
                Assert.Same(service, container.Resolve<IImageFileService>());
                // Removing the temporary folder deletes it together with the saved files.
                service.RemoveTempFolder();
                Assert.False(Directory.Exists(folder));
            }
        }
    }
}
