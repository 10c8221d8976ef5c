/*
 * Builds a temporary folder with one top-level file and a logs subfolder, archives them through
 * IZipArchiveWriter and reads the archive back with Ionic.Zip to check its comment, its entry
 * names and one entry's content.
 */
namespace Tests.Core.ZipArchive
{
    using System.IO;
    using System.Linq;

    using Autofac;

    using global::Core.Components.ZipArchive;

    using Ionic.Zip;

    using Xunit;

    public class ZipArchiveWriterTests
    {
        [Fact]
        public void FilesAndFoldersAreSavedAsAZipWithTheirEntries()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            File.WriteAllText(Path.Combine(folder, "report.txt"), "report");
            File.WriteAllText(Path.Combine(folder, "logs", "a.log"), "a");
            File.WriteAllText(Path.Combine(folder, "logs", "b.log"), "b");
            var zipPath = Path.Combine(folder, "out.zip");

            using (var container = Container.Build())
            {
                var writer = container.Resolve<IZipArchiveWriter>();
                writer.ArchiveComment = "diagnostics";
                writer.AddFile(Path.Combine(folder, "report.txt"));
                // The files of the logs folder are stored under the logs prefix, giving logs/a.log
                // and logs/b.log, while report.txt, added alone, sits at the root.
                writer.AddFilesFromDirectory(Path.Combine(folder, "logs"), "logs");
                // Wait blocks until the archive is written, so the container is disposed only
                // after saving.
                writer.SaveAsync(zipPath).Wait();
            }

            using (var zip = ZipFile.Read(zipPath))
            {
                Assert.Equal("diagnostics", zip.Comment);
                // Directory entries are dropped and the names sorted, so the check depends neither
                // on entry order nor on whether folders get entries of their own.
                Assert.Equal(new[] { "logs/a.log", "logs/b.log", "report.txt" }, zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n));
                using (var reader = new StreamReader(zip["logs/b.log"].OpenReader()))
                {
                    Assert.Equal("b", reader.ReadToEnd());
                }
            }

            // The folder, out.zip included, is deleted only when every assertion before it passed.
            Directory.Delete(folder, true);
        }
    }
}
