namespace Tests.Core.IO
{
    using System.Diagnostics;
    using System.IO;

    using Xunit;

    /// <summary>
    ///     Runs the example as its own program, so that it is the entry assembly whose embedded
    ///     resource the resource loader reads.
    /// </summary>
    public class ExampleTests
    {
        [Fact]
        public void TheExampleKeepsItsSiteAndReadsItsEmbeddedResource()
        {
            Container.BuildWithoutSettings().Dispose();
            var example = Path.Combine(Path.GetDirectoryName(typeof(ExampleTests).Assembly.Location), "Example.exe");
            var start = new ProcessStartInfo("mono", "\"" + example + "\" \"Quay 4\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("Current site read by a new container: 'Quay 4'", output);
                Assert.Contains("Embedded resource: A resource embedded in the example program.", output);
                Assert.Contains("Log-in with the camera's password: Ok", output);
                Assert.Contains("Camera: Entrance at 127.0.0.1:8080 (ACCC8E000001), user admin", output);
            }
        }
    }
}
