// Stand-in for the camera API's network share client (Telvonex.Vapix.Shares), over the simulated
// cameras' shares; a bound share becomes a disk of the camera.
namespace Telvonex.Vapix.Shares
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     A network share a camera knows, bound to one of its disks or not.
    /// </summary>
    public class NetworkShare
    {
        public NetworkShare(string shareId, string niceName, string address, string shareName, string userName, string password)
        {
            this.ShareId = shareId;
            this.NiceName = niceName;
            this.Address = address;
            this.ShareName = shareName;
            this.UserName = userName;
            this.Password = password;
        }

        public string ShareId { get; private set; }

        public string NiceName { get; private set; }

        public string Address { get; private set; }

        public string ShareName { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>Gets the disk the share is bound to, or null.</summary>
        public string DiskId { get; internal set; }

        public bool IsBound
        {
            get { return this.DiskId != null; }
        }

        internal NetworkShare Copy()
        {
            return (NetworkShare)this.MemberwiseClone();
        }
    }

    /// <summary>
    ///     Whether the camera reached the share.
    /// </summary>
    public class NetworkShareTestResult
    {
        public NetworkShareTestResult(bool isSuccessful, string error)
        {
            this.IsSuccessful = isSuccessful;
            this.Error = error;
        }

        public bool IsSuccessful { get; private set; }

        public string Error { get; private set; }
    }

    /// <summary>
    ///     Adds, changes, binds and tests a camera's network shares.
    /// </summary>
    public interface IShareClient
    {
        /// <summary>Lists the shares.</summary>
        Task<IEnumerable<NetworkShare>> ListNetworkSharesAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Adds a share and gives its id.</summary>
        Task<string> AddNetworkShareAsync(VapixDevice device, string niceName, string address, string shareName, string userName, string password, CancellationToken ct);

        /// <summary>Changes a share and gives its id.</summary>
        Task<string> ModifyNetworkShareAsync(VapixDevice device, string shareId, string niceName, string address, string shareName, string userName, string password, CancellationToken ct);

        /// <summary>Binds a share to a new disk and gives the disk's id.</summary>
        Task<string> BindNetworkShareAsync(VapixDevice device, string shareId, CancellationToken ct, bool autoMount = false);

        /// <summary>Unbinds a share from its disk.</summary>
        Task UnbindNetworkShareAsync(VapixDevice device, string shareId, CancellationToken ct);

        /// <summary>Tests whether the camera reaches the share's host.</summary>
        Task<NetworkShareTestResult> TestNetworkStorageAsync(VapixDevice device, string niceName, string address, string shareName, string userName, string password, CancellationToken ct);
    }

    /// <summary>
    ///     The share client over the simulated cameras.
    /// </summary>
    public class ShareClient : IShareClient
    {
        /// <summary>The port a network share host answers on (SMB).</summary>
        public static int SharePort = 445;

        public Task<IEnumerable<NetworkShare>> ListNetworkSharesAsync(VapixDevice device, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetShares(), ct);
        }

        public Task<string> AddNetworkShareAsync(VapixDevice device, string niceName, string address, string shareName, string userName, string password, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).SetShare(new NetworkShare(null, niceName, address, shareName, userName, password)), ct);
        }

        public Task<string> ModifyNetworkShareAsync(VapixDevice device, string shareId, string niceName, string address, string shareName, string userName, string password, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).SetShare(new NetworkShare(shareId, niceName, address, shareName, userName, password)), ct);
        }

        public Task<string> BindNetworkShareAsync(VapixDevice device, string shareId, CancellationToken ct, bool autoMount = false)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).BindShare(shareId, autoMount), ct);
        }

        public Task UnbindNetworkShareAsync(VapixDevice device, string shareId, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).UnbindShare(shareId), ct);
        }

        public async Task<NetworkShareTestResult> TestNetworkStorageAsync(VapixDevice device, string niceName, string address, string shareName, string userName, string password, CancellationToken ct)
        {
            SimulatedCameras.Connect(device);
            try
            {
                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(address, SharePort);
                    return new NetworkShareTestResult(true, null);
                }
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                return new NetworkShareTestResult(false, e.Message);
            }
        }
    }
}
