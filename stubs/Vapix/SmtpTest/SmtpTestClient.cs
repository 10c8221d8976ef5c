// Stand-in for the camera API's SMTP test (Telvonex.Vapix.SmtpTest): the simulated camera sends a
// test mail to the SMTP server of the configuration over a plain SMTP dialogue.
namespace Telvonex.Vapix.SmtpTest
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix.ActionRules.Recipients;

    /// <summary>
    ///     The account and mail of an SMTP test.
    /// </summary>
    public class SmtpTestData : SmtpExtended
    {
        public SmtpTestData(string emailFrom, string password, string emailTo, string subject, string message, string logOn, string popLogOn, int port, string host, string popPassword, int popPort, string popHost, string encryption, bool validateServerCertificate)
            : base(emailFrom, password, emailTo, subject, message, logOn, popLogOn, port, host, popPassword, popPort, popHost, encryption, validateServerCertificate)
        {
        }
    }

    /// <summary>
    ///     Lets a camera send a test mail.
    /// </summary>
    public interface ISmtpTestClient
    {
        /// <summary>Has the camera send a test mail; a refused mail throws a VapixProtocolException.</summary>
        Task TestSmtpConfigurationAsync(VapixDevice device, SmtpTestData data, CancellationToken ct);
    }

    /// <summary>
    ///     The SMTP test over the simulated cameras: HELO, MAIL FROM, RCPT TO, DATA, QUIT.
    /// </summary>
    public class SmtpTestClient : ISmtpTestClient
    {
        public async Task TestSmtpConfigurationAsync(VapixDevice device, SmtpTestData data, CancellationToken ct)
        {
            var camera = SimulatedCameras.Connect(device);
            try
            {
                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(data.Host, data.Port);
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true })
                    {
                        await ExpectAsync(reader, "220");
                        await SendAsync(writer, reader, "HELO " + camera.SerialNumber, "250");
                        await SendAsync(writer, reader, "MAIL FROM:<" + data.EmailFrom + ">", "250");
                        await SendAsync(writer, reader, "RCPT TO:<" + data.EmailTo + ">", "250");
                        await SendAsync(writer, reader, "DATA", "354");
                        await SendAsync(writer, reader, "Subject: " + data.Subject + "\r\n\r\n" + data.Message + "\r\n.", "250");
                        await SendAsync(writer, reader, "QUIT", "221");
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                throw new VapixProtocolException("SMTP test failed: " + e.Message, e);
            }
        }

        private static async Task SendAsync(StreamWriter writer, StreamReader reader, string line, string expectedCode)
        {
            await writer.WriteLineAsync(line);
            await ExpectAsync(reader, expectedCode);
        }

        private static async Task ExpectAsync(StreamReader reader, string expectedCode)
        {
            var reply = await reader.ReadLineAsync();
            if (reply == null || !reply.StartsWith(expectedCode, StringComparison.Ordinal))
            {
                throw new VapixProtocolException("SMTP server answered: " + reply);
            }
        }
    }
}
