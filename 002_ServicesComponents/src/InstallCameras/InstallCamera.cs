/*
 * Describes one camera to install: its endpoint, credentials, video source, capabilities, chosen
 * storage, model and firmware. The constructor validates the required values and then sets
 * everything; all setters are private. Storage-related flags are derived from StorageToUse and
 * InstallNetworkShare on each read. Download progress can be forwarded to an optional callback,
 * tagged with the model name.
 */
namespace Services.Components.InstallCameras
{
	using System;
	using System.Net;

	using Telvonex.Core.Contracts;
	using Telvonex.Vapix.Disks;
	using Telvonex.Web.Net;

	using Services.Components.CameraCapabilities;
	using Services.Components.Storage;

	public class InstallCamera
	{
		/// <summary>
		/// Optional and may stay null; HandleProgress checks it before each call.
		/// </summary>
		private readonly Action<FirmwareDownloadCameraProgress> reportAction;

		public InstallCamera(
			string name, 
			string address, 
			int port, 
			NetworkCredential credentials, 
			int videoSourceIndex, 
			bool isMultiplePortDevice, 
			bool isMultipleViewDevice, 
			bool hasPirSupport, 
			string serialNumber, 
			Disk storageToUse,
			NetworkShareInfo installNetworkShare, 
			bool diskAlreadyInstalled, 
			TiltOrientation tiltOrientation, 
			string modelName, 
			string firmwareVersion, 
			Action<FirmwareDownloadCameraProgress> reportAction = null)
		{
			Parameter.RequiresNotNullOrWhiteSpace(name);
			Parameter.RequiresNotNullOrWhiteSpace(address);
			// Together with the next check this limits the port to 1 through 65535.
			Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
			Parameter.Requires(port < 65536, "port must be less than 65536 but was {0}", port);
			Parameter.RequiresNotNullOrWhiteSpace(serialNumber);
			Parameter.RequiresNotNull(credentials);
			Parameter.RequiresNotNullOrWhiteSpace(modelName);
			Parameter.RequiresNotNullOrWhiteSpace(firmwareVersion);
			// Zero is a valid index, so a camera's first video source passes.
			Parameter.Requires(videoSourceIndex >= 0, "Invalid video source index: {0}", videoSourceIndex);

			this.reportAction = reportAction;

			this.Name = name;
			this.Address = address;
			this.Port = port;
			this.Credentials = credentials;
			this.VideoSourceIndex = videoSourceIndex;
			this.IsMultiplePortDevice = isMultiplePortDevice;
			this.IsMultipleViewDevice = isMultipleViewDevice;
			this.HasPirSupport = hasPirSupport;
			this.SerialNumber = serialNumber;
			// StorageToUse and InstallNetworkShare are not validated and may be null; the derived
			// properties below handle a null StorageToUse.
			this.StorageToUse = storageToUse;
			this.InstallNetworkShare = installNetworkShare;
			this.IsDiskAlreadyInstalled = diskAlreadyInstalled;
			this.TiltOrientation = tiltOrientation;
			this.ModelName = modelName;
			this.FirmwareVersion = firmwareVersion;
		}

		public string Name { get; private set; }

		public string Address { get; private set; }

		public int Port { get; private set; }

		public NetworkCredential Credentials { get; private set; }

		public int VideoSourceIndex { get; private set; }

		public bool IsMultiplePortDevice { get; private set; }

		public bool IsMultipleViewDevice { get; private set; }

		public bool HasPirSupport { get; private set; }

		public bool IsDiskAlreadyInstalled { get; private set; }

		public TiltOrientation TiltOrientation { get; private set; }

		public string SerialNumber { get; private set; }

		public Disk StorageToUse { get; private set; }

		public NetworkShareInfo InstallNetworkShare { get; private set; }

		/// <summary>
		/// True if any one storage route applies. With StorageToUse null but InstallNetworkShare
		/// set, the result is true. For a network-share disk whose Status is not Ok, with no
		/// install share and no disk already installed, it is false.
		/// </summary>
		public bool IsRecordable
		{
			get
			{
				return this.IsDiskAlreadyInstalled || this.IsStorageToUseSDCard || this.IsStorageToUseWorkingNetworkShare
					   || this.InstallNetworkShare != null;
			}
		}

		public bool IsStorageToUseSDCard
		{
			get
			{
				return this.StorageToUse != null && StorageToUse.IsSDCard;
			}
		}

		public bool IsStorageToUseWorkingNetworkShare
		{
			get
			{
				// A network-share disk counts only while its Status is Ok.
				return this.StorageToUse != null && StorageToUse.IsNetworkShare
					   && this.StorageToUse.Status == DiskConnectionStatus.Ok;
			}
		}

		public string ModelName { get; private set; }

		public string FirmwareVersion { get; private set; }

		/// <summary>
		/// Without a callback, progress is dropped. Otherwise each report is wrapped with ModelName
		/// so the receiver knows which model it concerns.
		/// </summary>
		public void HandleProgress(DownloadTaskProgress progress)
		{
			if (this.reportAction != null)
			{
				this.reportAction(new FirmwareDownloadCameraProgress(this.ModelName, progress));
			}
		}

		public override string ToString()
		{
			var endpoint = this.Address + ":" + this.Port;
			// Combines the serial number and the video source index, e.g. "S1 - 0".
			var camera = this.SerialNumber + " - " + this.VideoSourceIndex;
			// The anonymous object is the only element joined, so the text is its own ToString,
			// e.g. { camera = S1 - 0, endpoint = host:80, model = M, firmware = F }.
			return string.Join(",", new { camera, endpoint, model = ModelName, firmware = FirmwareVersion });
		}
	}
}
