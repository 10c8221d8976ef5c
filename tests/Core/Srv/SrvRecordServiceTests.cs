namespace Tests.Core.Srv
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Components.Srv;

    using Tests.Core.Discovery;

    using Xunit;

    public class SrvRecordServiceTests
    {
        [Fact]
        public void LookupOverUdpAndOverTcpGivesTheVideoEndpoint()
        {
            // Outside the namespace the class is handed to NetworkNamespace.RunInside and the test
            // returns at once; the assertions run only where IsInside is true.
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            using (var container = Container.Build())
            {
                // A new responder is started for each transport, because each one answers a single
                // request.
                foreach (var overTcp in new[] { false, true })
                {
                    using (new DnsResponder(overTcp))
                    {
                        var result = container.Resolve<ISrvRecordService>().GetSrvRecordAsync("cam.example.test", CancellationToken.None).Result;
                        Assert.Equal(new IPEndPoint(IPAddress.Parse("10.77.0.40"), 8443), result.IpEndPoint);
                    }
                }
            }
        }

        [Fact]
        public void AHostWithoutTheServiceGivesFailed()
        {
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            using (new DnsResponder(false))
            using (var container = Container.Build())
            {
                Assert.False(container.Resolve<ISrvRecordService>().GetSrvRecordAsync("other.example.test", CancellationToken.None).Result.IsSuccessful);
            }
        }

        /// <summary>
        ///     The namespace's DNS server on 127.0.0.1:53, over UDP or TCP: it knows the video service of
        ///     cam.example.test (cam.example.test:8443 at 10.77.0.40) and answers other names with no
        ///     records.
        /// </summary>
        private sealed class DnsResponder : IDisposable
        {
            /// <summary>
            /// The question a request must carry, in label form, before the responder gives an
            /// answer.
            /// </summary>
            private static readonly byte[] Known = Name("_telvonex-video._tcp.cam.example.test");
            private readonly UdpClient udp;
            private readonly TcpListener tcp;

            public DnsResponder(bool overTcp)
            {
                var endPoint = new IPEndPoint(IPAddress.Loopback, 53);
                if (overTcp)
                {
                    this.tcp = new TcpListener(endPoint);
                    this.tcp.Start();
                    Task.Run(async () =>
                    {
                        using (var client = await this.tcp.AcceptTcpClientAsync())
                        {
                            var stream = client.GetStream();
                            // Over TCP a DNS message is preceded by a two-byte big-endian length:
                            // the bytes 0 and 47 give a 47-byte request buffer.
                            var request = new byte[stream.ReadByte() << 8 | stream.ReadByte()];
                            stream.Read(request, 0, request.Length);
                            var reply = Reply(request);
                            // The reply goes back with the same two-byte length prefix, built from
                            // the high and low bytes of its length.
                            stream.Write(new[] { (byte)(reply.Length >> 8), (byte)reply.Length }.Concat(reply).ToArray(), 0, reply.Length + 2);
                        }
                    });
                }
                else
                {
                    this.udp = new UdpClient(endPoint);
                    Task.Run(async () =>
                    {
                        // Only one datagram is received, and the reply goes back to the sender's
                        // address and port.
                        var request = await this.udp.ReceiveAsync();
                        var reply = Reply(request.Buffer);
                        this.udp.Send(reply, reply.Length, request.RemoteEndPoint);
                    });
                }
            }

            public void Dispose()
            {
                this.udp?.Close();
                this.tcp?.Stop();
            }

            private static byte[] Reply(byte[] request)
            {
                // The question begins after the 12-byte header and must be the known name followed
                // by exactly the four bytes in the array, with nothing after them.
                var known = request.Skip(12).Take(Known.Length).SequenceEqual(Known) && request.Skip(12 + Known.Length).SequenceEqual(new byte[] { 0, 0x21, 0, 1 });
                var count = (byte)(known ? 1 : 0);
                // The reply keeps the request's two-byte id and copies its question, and count is
                // written into two header count fields, one answer plus one extra record for a
                // known name and none otherwise.
                var reply = request.Take(2).Concat(new byte[] { 0x81, 0x80, 0, 1, 0, count, 0, 0, 0, count }).Concat(request.Skip(12));
                if (known)
                {
                    var target = Name("cam.example.test");
                    // For a known name the answer's data length is 6 plus the target name's
                    // length, followed by the target name; a second record follows for that name,
                    // carrying the address 10.77.0.40.
                    reply = reply.Concat(new byte[] { 0xc0, 12, 0, 0x21, 0, 1, 0, 0, 0, 60, 0, (byte)(6 + target.Length), 0, 10, 0, 5, 0x20, 0xfb }).Concat(target)
                        .Concat(target).Concat(new byte[] { 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 10, 77, 0, 40 });
                }

                return reply.ToArray();
            }

            private static byte[] Name(string name)
            {
                // Each label is written as its length byte followed by its ASCII bytes, with a
                // zero byte at the end: "cam.example.test" gives 3 cam 7 example 4 test 0, which
                // is 18 bytes.
                return name.Split('.').SelectMany(label => new[] { (byte)label.Length }.Concat(Encoding.ASCII.GetBytes(label))).Concat(new byte[] { 0 }).ToArray();
            }
        }
    }
}
