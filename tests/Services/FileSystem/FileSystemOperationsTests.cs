/*
 * Runs the file-system service from the container through one lifecycle in a new temporary folder:
 * it builds a name, creates the folder, then writes, copies, renames, partly reads, lists and
 * deletes files. Each step acts on what the step before it left on disk, so the assertions must
 * stay in this order.
 */
namespace Tests.Services.FileSystem
{
    using System;
    using System.IO;
    using System.Linq;

    using Autofac;

    using global::Services.Components.FileSystem;

    using Xunit;

    public class FileSystemOperationsTests
    {
        [Fact]
        public void FilesAreWrittenCopiedRenamedReadAndDeleted()
        {
            // The "N" format gives 32 hex digits with no dashes, so each run gets its own folder.
            var folder = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));
            using (var container = Container.Build())
            {
                var files = container.Resolve<IFileSystemOperations>();
                // The name is built from the source "cam/1" with its slash turned into a dash, the
                // time formatted as 20240305_140709 and the extension, joined as
                // cam-1_20240305_140709.txt.
                var name = files.GetTimestampedFileName("cam/1", new DateTime(2024, 3, 5, 14, 7, 9), ".txt", "yyyyMMdd_HHmmss");
                Assert.Equal("cam-1_20240305_140709.txt", name);

                Assert.True(files.CreateDirectoryIfNotExists(folder));
                var file = Path.Combine(folder, name);
                Assert.True(files.CreateTextFile(file, "hello"));
                Assert.True(files.CopyFileAsync(file, Path.Combine(folder, "copy.txt"), false).Result);
                // A second copy to an existing target without overwrite returns false, and the
                // task does not fault, since .Result would throw.
                Assert.False(files.CopyFileAsync(file, Path.Combine(folder, "copy.txt"), false).Result);
                // Rename takes only a new file name, and the file stays in the same folder, which
                // the next line relies on.
                Assert.True(files.RenameFileAsync(file, "renamed.txt").Result);
                // Reading with a count of 3 returns the first three characters of "hello".
                Assert.Equal("hel", files.ReadFileAsync(Path.Combine(folder, "renamed.txt"), 3).Result);
                Assert.Equal(new[] { "copy.txt", "renamed.txt" }, files.EnumerateFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                Assert.True(files.DeleteFile(Path.Combine(folder, "copy.txt")));
                // The folder still holds renamed.txt, so deleting it returns false here and true
                // only once it is empty.
                Assert.False(files.DeleteDirectory(folder));
                Assert.True(files.DeleteFile(Path.Combine(folder, "renamed.txt")));
                Assert.True(files.DeleteDirectory(folder));
                Assert.False(files.DirectoryExists(folder));
            }
        }
    }
}
