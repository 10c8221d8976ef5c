/*
 * Checks a camera's resolver name servers and, only when both are blank, writes this computer's
 * DNS servers to it with DHCP turned off. InstallDnsAsync builds the VAPIX device from the camera,
 * reads the two resolver parameters, and passes the result and the same device to
 * HandleGetParametersAsync. That method decides whether to write anything. A VapixException from
 * the chain is logged and rethrown as a CameraInstallException.
 */
namespace Services.Components.InstallCameras
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using Telvonex.Core.Contracts;
	using Telvonex.Core.Logging;
	using Telvonex.Core.Threading;
	using Telvonex.Vapix;
	using Telvonex.Vapix.Param;

	using Core.Net;

	public class DnsInstallation : IDnsInstallation
	{
		/// <summary>
		/// The keys read from the camera; HandleGetParametersAsync looks the result up by these
		/// same two names.
		/// </summary>
		private static readonly ReadOnlyCollection<string> GetParameters =
			new ReadOnlyCollection<string>(new[] { "Network.Resolver.NameServer1", "Network.Resolver.NameServer2" });

		private readonly IParamClient paramClient;

		private readonly INetworkHelper networkHelper;

		public DnsInstallation(IParamClient paramClient, INetworkHelper networkHelper)
		{
			Parameter.RequiresNotNull(paramClient, "paramClient");
			Parameter.RequiresNotNull(networkHelper, "networkHelper");

			this.paramClient = paramClient;
			this.networkHelper = networkHelper;
		}

		public Task InstallDnsAsync(InstallCamera camera)
		{
			Parameter.RequiresNotNull(camera, "camera");
			Log.Info("Installing DNS on camera {0}", camera);

			var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

			// The handler runs only after the read completes, so any write is based on the values
			// just read.
			return paramClient.GetParametersAsync(device, GetParameters, CancellationToken.None)
				.Then(result => HandleGetParametersAsync(result, device)).Then(
					() =>
						{
							Log.Info("DNS installation finished on camera {0}", camera);
						}).Catch().ExceptionAndThrow<VapixException>(
						e =>
							{
								Log.Warn("Failed to get parameters, error: " + e.Message);
								throw new CameraInstallException("Failed get parameters");
							});
		}

		/// <summary>
		/// Needs at least one server, since First throws on an empty list; the caller's Any check
		/// guarantees this. Only the first two entries are used, so three computer servers give
		/// DNSServer1 and DNSServer2 from the first two.
		/// </summary>
		private static NameValueCollection CreateSetParameters(IList<string> dnsServers)
		{
			var setParameters = new NameValueCollection
									{
										{ "Network.Resolver.ObtainFromDHCP", "no" }, 
										{ "Network.DNSServer1", dnsServers.First() }
									};

			if (dnsServers.Count > 1)
			{
				setParameters.Add("Network.DNSServer2", dnsServers[1]);
			}

			return setParameters;
		}

		private Task HandleGetParametersAsync(NameValueCollection result, VapixDevice device)
		{
			var dnsServer1 = result["Network.Resolver.NameServer1"];
			var dnsServer2 = result["Network.Resolver.NameServer2"];

			// One non-blank value is enough to skip the write: NameServer1 blank with NameServer2
			// filled still leaves the camera untouched.
			if (!string.IsNullOrWhiteSpace(dnsServer1) || !string.IsNullOrWhiteSpace(dnsServer2))
			{
				Log.Info("Camera has at least one OK DNS server: {0} {1} - no action", dnsServer1, dnsServer2);
				return TaskBuilder.FromIsCompleted();
			}

			Log.Info("Camera has no OK DNS server - set to current computers");

			var computerDnsServers = networkHelper.GetComputerDnsServers();
			// With no local servers the method returns a completed task after a warning, so
			// nothing is written and CreateSetParameters never gets an empty list.
			if (!computerDnsServers.Any())
			{
				Log.Warn("Unable to retrieve any DNS server from local computer");
				return TaskBuilder.FromIsCompleted();
			}

			return paramClient.SetParametersAsync(device, CreateSetParameters(computerDnsServers), CancellationToken.None);
		}
	}
}
