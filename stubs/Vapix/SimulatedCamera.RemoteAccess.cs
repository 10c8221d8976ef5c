// Stand-in for the camera's remote-access add-on ("RemoteAccess"): once started it answers the
// one-time setup over TLS on port 2902 of the camera's address (a loopback address here), keeps the
// salt, cloud address and device token it is given, signs one-time passwords as the cloud's device
// user service checks them, keeps a backup of its setup over an upgrade, and tells through the
// parameter RemoteAccess.OneTimeSetup whether it waits for its setup ("0") or has it ("1").
namespace Telvonex.Vapix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;

    using Telvonex.Web.Cryptography;
    using Telvonex.Web.Unil;

    public partial class SimulatedCamera
    {
        /// <summary>The add-on's name and the port of its setup.</summary>
        public const string RemoteAccessApplication = "RemoteAccess";

        public const int RemoteAccessSetupPort = 2902;

        private static readonly Dictionary<string, SimulatedCamera> RemoteAccessCameras = new Dictionary<string, SimulatedCamera>();

        private Dictionary<string, string> remoteAccessSetup = new Dictionary<string, string>();
        private Dictionary<string, string> remoteAccessBackup;

        /// <summary>Gives the device token the add-on was set up with ("token&amp;secret"), or null.</summary>
        public string RemoteAccessDeviceCredentials
        {
            get
            {
                lock (this.syncRoot)
                {
                    string credentials;
                    return this.remoteAccessSetup.TryGetValue("SetDeviceCredentials", out credentials) ? credentials : null;
                }
            }
        }

        partial void ApplicationInstalled(string name)
        {
            if (name == RemoteAccessApplication)
            {
                this.remoteAccessSetup = this.remoteAccessBackup ?? new Dictionary<string, string>();
                this.remoteAccessBackup = null;
                if (this.parameters.ContainsKey(Parameters.RemoteAccess.OneTimeSetup))
                {
                    this.WriteOneTimeSetup();
                }
            }
        }

        partial void ApplicationStarted(string name)
        {
            if (name == RemoteAccessApplication)
            {
                this.WriteOneTimeSetup();
                StartRemoteAccessResponder(this);
            }
        }

        partial void ApplicationRemoved(string name)
        {
            if (name == RemoteAccessApplication)
            {
                this.parameters.Remove(Parameters.RemoteAccess.OneTimeSetup);
                this.remoteAccessSetup = new Dictionary<string, string>();
                this.remoteAccessBackup = null;
            }
        }

        private void WriteOneTimeSetup()
        {
            this.parameters[Parameters.RemoteAccess.OneTimeSetup] = this.remoteAccessSetup.ContainsKey("SetDeviceCredentials") ? "1" : "0";
        }

        /// <summary>Answers one setup request; gives null to refuse it.</summary>
        private string AnswerRemoteAccessRequest(string type, string message)
        {
            lock (this.syncRoot)
            {
                var parts = message.Split('&');
                switch (type)
                {
                    case "Salt":
                        return this.KeepRemoteAccessSetup(type, message, message.Length > 0);
                    case "Address":
                        return this.KeepRemoteAccessSetup(type, message, Uri.IsWellFormedUriString(message, UriKind.Absolute));
                    case "Signature":
                        return parts.Length == 2 ? DeviceUserClient.Sign(this.SerialNumber, parts[0], parts[1]) : null;
                    case "SetDeviceCredentials":
                        var answer = this.KeepRemoteAccessSetup(type, message, parts.Length == 2 && this.remoteAccessSetup.ContainsKey("Salt") && this.remoteAccessSetup.ContainsKey("Address"));
                        this.WriteOneTimeSetup();
                        return answer;
                    case "Backup":
                        this.remoteAccessBackup = new Dictionary<string, string>(this.remoteAccessSetup);
                        return string.Empty;
                    default:
                        return null;
                }
            }
        }

        private string KeepRemoteAccessSetup(string type, string message, bool valid)
        {
            if (valid)
            {
                this.remoteAccessSetup[type] = message;
            }

            return valid ? string.Empty : null;
        }

        /// <summary>Listens at the camera's address once; later a camera started there takes the connections.</summary>
        private static void StartRemoteAccessResponder(SimulatedCamera camera)
        {
            lock (RemoteAccessCameras)
            {
                var listening = RemoteAccessCameras.ContainsKey(camera.Address);
                RemoteAccessCameras[camera.Address] = camera;
                IPAddress address;
                if (listening || !IPAddress.TryParse(camera.Address, out address))
                {
                    return;
                }

                var listener = new TcpListener(address, RemoteAccessSetupPort);
                listener.Start();
                var certificate = CertificateGenerator.Create("CN=Remote Access");
                Task.Run(
                    async () =>
                    {
                        while (true)
                        {
                            var client = await listener.AcceptTcpClientAsync();
                            SimulatedCamera current;
                            lock (RemoteAccessCameras)
                            {
                                current = RemoteAccessCameras[camera.Address];
                            }

                            AnswerRemoteAccessAsync(current, client, certificate);
                        }
                    });
            }
        }

        /// <summary>
        ///     A request is a 4-byte big-endian length and the UTF-8 text "Type Message"; an answer is a
        ///     code byte (0 success, 1 error), a 4-byte big-endian length and the UTF-8 payload.
        /// </summary>
        private static async Task AnswerRemoteAccessAsync(SimulatedCamera camera, TcpClient client, X509Certificate2 certificate)
        {
            using (client)
            using (var stream = new SslStream(client.GetStream(), false, (sender, clientCertificate, chain, errors) => clientCertificate != null))
            {
                try
                {
                    if (!camera.IsApplicationRunning(RemoteAccessApplication))
                    {
                        return;
                    }

                    await stream.AuthenticateAsServerAsync(certificate, true, SslProtocols.Tls, false);
                    byte[] request;
                    while ((request = await ReadFrameAsync(stream)) != null)
                    {
                        var text = Encoding.UTF8.GetString(request);
                        var space = text.IndexOf(' ');
                        var answer = camera.AnswerRemoteAccessRequest(space < 0 ? text : text.Substring(0, space), space < 0 ? string.Empty : text.Substring(space + 1));
                        var payload = Encoding.UTF8.GetBytes(answer ?? "refused");
                        var frame = new byte[5 + payload.Length];
                        frame[0] = (byte)(answer == null ? 1 : 0);
                        BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(frame, 1);
                        payload.CopyTo(frame, 5);
                        await stream.WriteAsync(frame, 0, frame.Length);
                    }
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException || e is ObjectDisposedException)
                {
                }
            }
        }

        private static async Task<byte[]> ReadFrameAsync(Stream stream)
        {
            var header = await ReadExactlyAsync(stream, 4);
            return header == null ? null : await ReadExactlyAsync(stream, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0)));
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int length)
        {
            var buffer = new byte[length];
            for (var read = 0; read < length;)
            {
                var count = await stream.ReadAsync(buffer, read, length - read);
                if (count == 0)
                {
                    return null;
                }

                read += count;
            }

            return buffer;
        }
    }
}
