namespace Tests.Core.Discovery
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;

    using Xunit;

    /// <summary>
    ///     Runs a test again inside a network namespace of its own, so that its multicast searches and
    ///     DNS queries reach only the responders the test starts there, never this machine's LAN. The
    ///     namespace holds loopback and a veth pair whose end tvx0 has 10.77.0.1 and 10.77.0.2 and
    ///     carries multicast; its resolv.conf names 127.0.0.1 as the DNS server. Needs root and ip.
    /// </summary>
    internal static class NetworkNamespace
    {
        private const string Variable = "TELVONEX_TEST_NETNS";

        private static readonly string[] Setup =
        {
            "link set lo up", "link add tvx0 type veth peer name tvx1", "addr add 10.77.0.1/24 dev tvx0",
            "addr add 10.77.0.2/24 dev tvx0", "link set tvx1 up", "link set tvx0 up", "route add 224.0.0.0/4 dev tvx0"
        };

        /// <summary>True inside the namespace; outside, the test calls <see cref="RunInside" /> and returns.</summary>
        public static bool IsInside => Environment.GetEnvironmentVariable(Variable) == "1";

        /// <summary>Runs the calling test in a fresh namespace and asserts that it passed there.</summary>
        public static void RunInside(Type testClass, [CallerMemberName] string test = null)
        {
            var name = "tvx" + Process.GetCurrentProcess().Id;
            var folder = "/etc/netns/" + name;
            Run("ip", "netns add " + name);
            try
            {
                foreach (var command in Setup)
                {
                    Run("ip", "-n " + name + " " + command);
                }

                Directory.CreateDirectory(folder);
                File.WriteAllText(folder + "/resolv.conf", "nameserver 127.0.0.1\n");
                var output = Run("ip", string.Format(
                    "netns exec {0} env {1}=1 {2} \"{3}\" \"{4}\" -noshadow -parallel none -method \"{5}.{6}\"",
                    name, Variable, Process.GetCurrentProcess().MainModule.FileName, Environment.GetCommandLineArgs()[0],
                    testClass.Assembly.Location, testClass.FullName, test));
                Assert.True(output.Contains("Total: 1, Errors: 0, Failed: 0"), output.Replace("Total:", "Total"));
            }
            finally
            {
                Run("ip", "netns del " + name);
                Directory.Delete(folder, true);
            }
        }

        private static string Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                if (file == "ip" && process.ExitCode != 0 && !arguments.StartsWith("netns exec", StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("ip " + arguments + ": " + output);
                }

                return output;
            }
        }
    }
}
