/*
 * Tests the device discovery service and its reply parser against a camera that the test plays
 * itself. MdnsResponder builds the multicast DNS reply a camera sends and, once constructed,
 * answers matching PTR questions with it; the parser test feeds the same bytes straight in. The
 * two tests that send network traffic or change a link first rerun themselves through
 * NetworkNamespace. Their search and link change therefore stay inside a private namespace where
 * tvx0 carries 10.77.0.1. The parser test needs no network and runs in place.
 */
namespace Tests.Core.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Components.Discovery;
    using global::Core.Components.Discovery.Bonjour;

    using Xunit;

    public class DiscoveryServiceTests
    {
        [Fact]
        public void BonjourSearchReportsTheCameraThatAnswers()
        {
            // RunInside takes this method's name through CallerMemberName, so only this test is
            // rerun, and inside the namespace this check passes and the body below runs.
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            // The responder is started first so that it has already joined the multicast group
            // when the search sends its question.
            using (var camera = new MdnsResponder())
            using (var container = Container.Build())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                var found = new ManualResetEventSlim();
                // The callback only signals that a device arrived, and the 10-second wait bounds
                // the test well inside the token's 30 seconds.
                var search = container.Resolve<IDiscoveryService>().GetDevicesAsync(device => found.Set(), cts.Token);
                Assert.True(found.Wait(TimeSpan.FromSeconds(10)));
                // Cancelling is what ends the search; the test expects its task then to complete
                // with the devices found, not fault, so Result returns them.
                cts.Cancel();

                var device = search.Result.First();
                Assert.Equal(new IPEndPoint(IPAddress.Parse("10.77.0.30"), 80), device.Address);
                Assert.Equal(new IPEndPoint(IPAddress.Parse("169.254.12.34"), 80), device.LinkLocal);
                Assert.Equal("00408CAB12CD", device.SerialNumber);
                Assert.Equal(IPAddress.Parse("10.77.0.1"), device.InterfaceAddress);
            }
        }

        [Fact]
        public void AStaticInterfaceIsFoundOnlyWhileItIsUp()
        {
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            using (var container = Container.Build())
            {
                var service = container.Resolve<IDiscoveryService>();
                Assert.True(service.IsStaticNetworkInterfaceAvailable());
                // Taking tvx0 down inside the namespace changes only the namespace's link, and the
                // service is expected to see it with no wait.
                System.Diagnostics.Process.Start("ip", "link set tvx0 down").WaitForExit();
                Assert.False(service.IsStaticNetworkInterfaceAvailable());
            }
        }

        [Fact]
        public void TheParserReadsOnlyDeviceRepliesAndRejectsCutOnes()
        {
            using (var container = Container.Build())
            {
                var parser = container.Resolve<IParser>();
                var reply = MdnsResponder.Reply("macaddress=00408cab12cd");
                Assert.Equal("00408CAB12CD", parser.Parse(reply).SerialNumber);

                // Byte 2 is the one the responder checks for zero to spot a query; clearing it on
                // a copy makes the reply look like a query, which the parser skips with null
                // rather than an error.
                var query = (byte[])reply.Clone();
                query[2] = 0;
                Assert.Null(parser.Parse(query));
                // A reply without macaddress in its TXT, and seven bytes (fewer than the 12-byte
                // header), both throw FormatException.
                Assert.Throws<FormatException>(() => parser.Parse(MdnsResponder.Reply("model=TQ-1")));
                Assert.Throws<FormatException>(() => parser.Parse(new byte[7]));
            }
        }

        /// <summary>
        ///     A camera answering multicast DNS PTR questions for _telvonex-video._tcp.local on 10.77.0.1,
        ///     the way cameras answer the search: one PTR answer, then SRV (port 80), TXT (serial) and two A records.
        /// </summary>
        internal sealed class MdnsResponder : IDisposable
        {
            private readonly UdpClient socket = new UdpClient();

            public MdnsResponder()
            {
                // ReuseAddress lets the bind share port 5353 with other sockets that also allow
                // reuse.
                this.socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.socket.Client.Bind(new IPEndPoint(IPAddress.Any, 5353));
                this.socket.JoinMulticastGroup(IPAddress.Parse("224.0.0.251"), IPAddress.Parse("10.77.0.1"));
                // The answering loop runs on a pool thread for the responder's life. Dispose
                // closes the socket, which makes the pending Receive throw and so ends the loop.
                Task.Run(() =>
                {
                    var reply = Reply("macaddress=00408cab12cd");
                    // The question to match is the encoded service name followed by the two-byte
                    // PTR type.
                    var question = Name("_telvonex-video._tcp.local").Concat(new byte[] { 0, 0x0c }).ToArray();
                    while (true)
                    {
                        var sender = new IPEndPoint(IPAddress.Any, 0);
                        var query = this.socket.Receive(ref sender);
                        // A message counts as the search only if it is longer than the 12-byte
                        // header, has byte 2 zero (a query, not another reply) and carries this
                        // name and type as its first question; anything else is ignored.
                        if (query.Length > 12 && query[2] == 0 && query.Skip(12).Take(question.Length).SequenceEqual(question))
                        {
                            // The reply goes unicast to the asking socket's address and port, not
                            // to the group.
                            this.socket.Send(reply, reply.Length, sender);
                        }
                    }
                });
            }

            public static byte[] Reply(string text)
            {
                // The 12-byte header ahead of the records; its counts must stay in step with the
                // five Record calls below, one PTR answer then four more.
                var data = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 4 };
                Record(data, "_telvonex-video._tcp.local", 0x0c, Name("cam._telvonex-video._tcp.local"));
                // The SRV value carries port 80 in its third two-byte field, then the target name
                // cam.local.
                Record(data, "cam._telvonex-video._tcp.local", 0x21, new byte[] { 0, 0, 0, 0, 0, 80 }.Concat(Name("cam.local")).ToArray());
                // TXT data is one string behind a single length byte, so text must stay under 256
                // characters; callers pass one key=value pair.
                Record(data, "cam._telvonex-video._tcp.local", 0x10, new[] { (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());
                // cam.local gets two A records: the routable address first, then the link-local
                // one.
                Record(data, "cam.local", 1, new byte[] { 10, 77, 0, 30 });
                Record(data, "cam.local", 1, new byte[] { 169, 254, 12, 34 });
                return data.ToArray();
            }

            public void Dispose()
            {
                this.socket.Close();
            }

            private static void Record(List<byte> data, string name, byte type, byte[] value)
            {
                data.AddRange(Name(name));
                // After the name come type, class, TTL and a two-byte length whose high byte is
                // fixed at zero, so a value must be at most 255 bytes.
                data.AddRange(new byte[] { 0, type, 0x80, 1, 0, 0, 0, 120, 0, (byte)value.Length });
                data.AddRange(value);
            }

            private static byte[] Name(string name)
            {
                // Each dot-separated label gets a length byte ahead of it, a zero byte ends the
                // name, and nothing is compressed: "cam.local" becomes 3 c a m 5 l o c a l 0,
                // eleven bytes.
                return name.Split('.').SelectMany(label => new[] { (byte)label.Length }.Concat(Encoding.ASCII.GetBytes(label))).Concat(new byte[] { 0 }).ToArray();
            }
        }
    }
}
