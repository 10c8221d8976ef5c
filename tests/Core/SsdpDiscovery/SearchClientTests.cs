namespace Tests.Core.SsdpDiscovery
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Components.SsdpDiscovery;
    using global::Core.Components.SsdpDiscovery.Private;

    using Tests.Core.Discovery;

    using Xunit;

    public class SearchClientTests
    {
        [Fact]
        public void SearchReportsTheDeviceThatAnswersAndTheOneThatAnnouncesItself()
        {
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            using (var devices = new SsdpResponder())
            using (var container = Container.Build())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                var found = new ConcurrentDictionary<string, SsdpDevice>();
                // The callback can run on other threads, so devices go into a concurrent
                // dictionary, keyed by name so repeats overwrite one entry.
                var search = container.Resolve<ISearchClient>().SearchAsync(device => found[device.UniqueDeviceName] = device, SearchOption.HostDevices, cts.Token);
                // Waits at most 10 seconds for both devices, then cancels the search and waits for
                // it to end; a missing device shows up as a failed dictionary lookup below.
                SpinWait.SpinUntil(() => found.Count == 2, TimeSpan.FromSeconds(10));
                cts.Cancel();
                search.Wait();

                var answered = found["uuid:a"];
                Assert.Equal("Door camera", answered.Name);
                Assert.Equal("Telvonex", answered.Manufacturer);
                Assert.Equal("TQ-1", answered.ModelName);
                Assert.Equal("http://10.77.0.1/", answered.Address);
                Assert.Equal("00408CAB12CD", answered.SerialNumber);
                // The description address is the one taken from the unicast reply's LOCATION
                // header, including the port picked at start.
                Assert.Equal(devices.Location("10.77.0.1"), answered.DeviceDescriptionAddress);
                Assert.Equal("Yard camera", found["uuid:b"].Name);
            }
        }

        [Fact]
        public void OnlyRepliesAndNotificationsWithALocationAreRead()
        {
            using (var container = Container.Build())
            {
                var parser = container.Resolve<ISsdpPacketParser>();
                Func<string, byte[]> bytes = Encoding.UTF8.GetBytes;
                // A lowercase notify start line with a lowercase location header is accepted, and
                // the value is read under the key "Location".
                Assert.Equal("http://h/d.xml", parser.ParseSearchResponsePacket(bytes("notify * http/1.1\r\nlocation: http://h/d.xml\r\n\r\n"))["Location"]);
                Assert.Null(parser.ParseSearchResponsePacket(bytes("M-SEARCH * HTTP/1.1\r\nLOCATION: http://h/d.xml\r\n\r\n")));
                Assert.Null(parser.ParseSearchResponsePacket(bytes("HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\n\r\n")));
                // A header line without a colon makes the whole packet be rejected, even though a
                // location is present.
                Assert.Null(parser.ParseSearchResponsePacket(bytes("HTTP/1.1 200 OK\r\nLOCATION: http://h/d.xml\r\nbroken\r\n\r\n")));

                // An XML document that breaks off is reported as an SsdpException.
                Assert.Throws<SsdpException>(() => container.Resolve<IDeviceXmlParser>().GetDevice("<root><device>", new Uri("http://h/d.xml")));
            }
        }

        /// <summary>
        ///     Two devices in the namespace: "Door camera" at 10.77.0.1 answers the root device
        ///     search, "Yard camera" at 10.77.0.2 announces itself with NOTIFY after each search;
        ///     both serve their description over HTTP.
        /// </summary>
        private sealed class SsdpResponder : IDisposable
        {
            /// <summary>
            /// A format string: {0} is the friendly name, {1} the UDN suffix and {2} the host used
            /// in the presentation URL.
            /// </summary>
            private const string Description = "<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>urn:schemas-upnp-org:device:Basic:1</deviceType>"
                + "<friendlyName>{0}</friendlyName><manufacturer>Telvonex</manufacturer><modelName>TQ-1</modelName><serialNumber>00408CAB12CD</serialNumber>"
                + "<UDN>uuid:{1}</UDN><presentationURL>http://{2}/</presentationURL></device></root>";

            private static readonly IPEndPoint Group = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
            private readonly UdpClient listener = new UdpClient();
            private readonly UdpClient door = new UdpClient(new IPEndPoint(IPAddress.Parse("10.77.0.1"), 0));
            private readonly UdpClient yard = new UdpClient(new IPEndPoint(IPAddress.Parse("10.77.0.2"), 0));
            private readonly HttpListener http = new HttpListener();
            private readonly int port;

            public SsdpResponder()
            {
                // Binding a TCP listener to port 0 gets a free port from the system; it is stopped
                // again so the HTTP listener can take that port on every address.
                var probe = new TcpListener(IPAddress.Any, 0);
                probe.Start();
                this.port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                this.http.Prefixes.Add("http://*:" + this.port + "/");
                this.http.Start();
                Task.Run(() => this.Serve());

                this.listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.listener.Client.Bind(new IPEndPoint(IPAddress.Any, Group.Port));
                this.listener.JoinMulticastGroup(Group.Address, IPAddress.Parse("10.77.0.1"));
                Task.Run(() => this.Answer());
            }

            public Uri Location(string host)
            {
                return new Uri("http://" + host + ":" + this.port + "/description.xml");
            }

            public void Dispose()
            {
                this.listener.Close();
                this.http.Close();
            }

            private async Task Answer()
            {
                while (true)
                {
                    var request = await this.listener.ReceiveAsync();
                    var text = Encoding.UTF8.GetString(request.Buffer);
                    // Only a root-device discovery search gets an answer; other traffic on the
                    // group, such as the NOTIFY sent below, is ignored.
                    if (text.StartsWith("M-SEARCH * HTTP/1.1", StringComparison.Ordinal) && text.Contains("ST: upnp:rootdevice") && text.Contains("MAN: \"ssdp:discover\""))
                    {
                        Send(this.door, "HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nUSN: uuid:a::upnp:rootdevice\r\nLOCATION: " + this.Location("10.77.0.1") + "\r\n\r\n", request.RemoteEndPoint);
                        // The yard device answers only through the NOTIFY sent 300 ms later to the
                        // group, so the search has to pick up announcements as well as direct
                        // replies.
                        await Task.Delay(300);
                        Send(this.yard, "NOTIFY * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nNT: upnp:rootdevice\r\nNTS: ssdp:alive\r\nUSN: uuid:b::upnp:rootdevice\r\nLOCATION: " + this.Location("10.77.0.2") + "\r\n\r\n", Group);
                    }
                }
            }

            private async Task Serve()
            {
                while (true)
                {
                    var context = await this.http.GetContextAsync();
                    var host = context.Request.Url.Host;
                    var answer = Encoding.UTF8.GetBytes(string.Format(Description, host == "10.77.0.1" ? "Door camera" : "Yard camera", host == "10.77.0.1" ? "a" : "b", host));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }

            private static void Send(UdpClient socket, string text, IPEndPoint to)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                socket.Send(bytes, bytes.Length, to);
            }
        }
    }
}
