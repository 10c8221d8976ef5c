/*
 * Tests the web task client against a local HTTP responder that echoes each request as its method,
 * path and body. One test checks that GET and POST give back that echo text. The other makes the
 * responder wait three seconds. It expects both a per-call timeout and a cancelled token to fail
 * the call with a WebException whose message starts with Timeout.
 */
namespace Tests.Core.Net
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Net;

    using Xunit;

    public class WebTaskClientTests
    {
        [Fact]
        public void GetAndPostGiveTheResponderAnswer()
        {
            using (var responder = new Responder(TimeSpan.Zero))
            using (var container = Container.Build())
            {
                var client = container.Resolve<IWebTaskClient>();
                // A GET has no body, so Trim drops the echo's trailing space and the answer is
                // just method and path.
                Assert.Equal("GET /status", client.GetStringAsync(responder.Uri("status"), CancellationToken.None).Result);
                // The responder ignores authentication, so the credentials cannot affect the
                // answer; the echo shows the body arrived as given.
                Assert.Equal("POST /users name=ann", client.PostStringAsync(responder.Uri("users"), "name=ann", new NetworkCredential("root", "pass"), "text/plain", CancellationToken.None).Result);
            }
        }

        [Fact]
        public void ATimeOutAndACancellationEndInATimeoutWebException()
        {
            using (var responder = new Responder(TimeSpan.FromSeconds(3)))
            using (var container = Container.Build())
            {
                var client = container.Resolve<IWebTaskClient>();
                // The 200 ms timeout runs out long before the 3-second reply; Wait wraps the
                // failure in an AggregateException whose inner exception is the client's own.
                var timedOut = Assert.Throws<AggregateException>(() => client.GetStringAsync(responder.Uri("slow"), CancellationToken.None, TimeSpan.FromMilliseconds(200)).Wait());
                Assert.StartsWith("Timeout", Assert.IsType<WebException>(timedOut.InnerException).Message);

                // Here no timeout is given and the token cancels after 200 ms. The client is
                // expected to report this as a Timeout WebException too, not as a cancellation
                // exception.
                var canceled = Assert.Throws<AggregateException>(() => client.PostStringAsync(responder.Uri("slow"), "x", new CancellationTokenSource(200).Token).Wait());
                Assert.StartsWith("Timeout", Assert.IsType<WebException>(canceled.InnerException).Message);
            }
        }

        /// <summary>
        ///     An HTTP responder on loopback that answers with the method, path and body it got.
        /// </summary>
        private sealed class Responder : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly int port;

            public Responder(TimeSpan delay)
            {
                // Binding a listener to port 0 lets the system pick a free loopback port, which is
                // read and released so that HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                this.port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                this.listener.Prefixes.Add("http://127.0.0.1:" + this.port + "/");
                this.listener.Start();
                // Requests are served one at a time in this loop, so with a delay a second request
                // waits behind the first.
                Task.Run(async () =>
                {
                    while (this.listener.IsListening)
                    {
                        var context = await this.listener.GetContextAsync();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        await Task.Delay(delay);
                        // AbsolutePath drops scheme, host and port, so a request for status echoes
                        // as /status.
                        var answer = Encoding.UTF8.GetBytes((context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body).Trim());
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });
            }

            public Uri Uri(string path)
            {
                return new Uri("http://127.0.0.1:" + this.port + "/" + path);
            }

            public void Dispose()
            {
                // Closing the listener clears IsListening and makes a pending GetContextAsync
                // fail, which ends the serving loop.
                this.listener.Close();
            }
        }
    }
}
