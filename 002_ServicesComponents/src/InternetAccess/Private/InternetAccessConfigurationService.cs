/*
 * Turns internet access for one camera on and off, and checks whether it is on, by calling the
 * name-service, gateway (NAT traversal) and dynamic DNS services in a fixed order. Progress and
 * results go out as SiteCameraState notifications keyed by the camera's serial number rather than
 * as return values, and the camera and web exceptions listed in each method are logged and turned
 * into states. Enabling retries itself once with no delay and, if the second attempt also fails,
 * rolls the camera back through the disable path using the failure state. Disabling retries once
 * after a short delay. A successful enable starts the camera state notifier, and disabling stops
 * it and then starts a site synchronization.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Web;
using Telvonex.Web.OAuth;
using Services.Components.Cameras;
using Services.Components.InternetAccess.Monitoring;

namespace Services.Components.InternetAccess.Private
{
	internal class InternetAccessConfigurationService : IInternetAccessConfigurationService
	{
		private readonly IDynamicDnsService dynamicDnsService;
		private readonly ITelvonexNSService telvonexNSService;
		private readonly IGatewayService gatewayService;
		private readonly IInternetCameraStatusService internetCameraStatusService;
		private readonly ICameraStateNotifyingService cameraStateNotifyingService;
		private readonly IInternetSiteSyncService internetSiteSyncService;
		private readonly ITimeSource timeSource;
		/// <summary>
		/// Pause before the single retry of a disable; the enable path retries at once, without
		/// waiting.
		/// </summary>
		private readonly TimeSpan retryDelay = TimeSpan.FromSeconds(1);

		public InternetAccessConfigurationService(IDynamicDnsService dynamicDnsService, ITelvonexNSService telvonexNSService, IGatewayService gatewayService, IInternetCameraStatusService internetCameraStatusService, ICameraStateNotifyingService cameraStateNotifyingService, IInternetSiteSyncService internetSiteSyncService, ITimeSource timeSource)
		{
			this.dynamicDnsService = dynamicDnsService;
			this.telvonexNSService = telvonexNSService;
			this.gatewayService = gatewayService;
			this.internetCameraStatusService = internetCameraStatusService;
			this.cameraStateNotifyingService = cameraStateNotifyingService;
			this.internetSiteSyncService = internetSiteSyncService;
			this.timeSource = timeSource;
		}

		/// <summary>
		/// Both NAT and name service on gives CameraParametersEnabled and starts notifications; NAT
		/// alone gives NatEnabled; NAT off gives Disabled whatever the name service says. The two
		/// queries run in sequence, so the name service is only asked once the NAT query has
		/// succeeded. Exceptions of other types escape with CheckingCameraParameters as the last
		/// reported state.
		/// </summary>
		public async Task StartCameraEnabledCheckAsync(Camera camera, CancellationToken ct)
		{
			Parameter.RequiresNotNull(camera, "StartCameraEnabledCheckAsync");

			NotifyStatus(camera.SerialNumber, SiteCameraState.CheckingCameraParameters);

			try
			{
				bool isNATEnabled = await this.gatewayService.IsNATEnabledAsync(camera, ct);
				bool isTelvonexNSEnabled = await this.telvonexNSService.IsTelvonexNSEnabledAsync(camera, ct);

				if (isNATEnabled && isTelvonexNSEnabled)
				{
					NotifyStatus(camera.SerialNumber, SiteCameraState.CameraParametersEnabled);
					this.cameraStateNotifyingService.StartNotifying(camera);
				}
				else if (isNATEnabled)
				{
					NotifyStatus(camera.SerialNumber, SiteCameraState.NatEnabled);
				}
				else
				{
					NotifyStatus(camera.SerialNumber, SiteCameraState.Disabled);
				}
			}
			catch (NoContactException e)
			{
				Log.Warn("Could not contact camera: {0}, {1}", camera, e);
				NotifyStatus(camera.SerialNumber, SiteCameraState.NoContact);
			}
			catch (InvalidCredentialsException e)
			{
				Log.Warn("Invalid credentials: {0}, {1}", camera, e);
				NotifyStatus(camera.SerialNumber, SiteCameraState.InvalidCredentials);
			}
			catch (VapixException e)
			{
				Log.Warn("Camera error: {0}, {1}", camera, e);
				NotifyStatus(camera.SerialNumber, SiteCameraState.CameraError);
			}
			catch (OperationCanceledException)
			{
				Log.Info("Canceled for camera: {0} ", camera);
				NotifyStatus(camera.SerialNumber, SiteCameraState.Canceled);
			}
		}

		/// <summary>
		/// Steps run in order: reset the name service, enable NAT traversal, register with dynamic
		/// DNS using the credentials, then report success and start notifying. Any failure skips
		/// the remaining steps.
		/// </summary>
		public async Task EnableInternetCameraAccessAsync(Camera camera, TokenCredentials credentials, CancellationToken ct, bool retry = true)
		{
			Parameter.RequiresNotNull(camera, "EnableInternetCameraAccessAsync");
			Parameter.RequiresNotNull(credentials, "EnableInternetCameraAccessAsync");

			NotifyStatus(camera.SerialNumber, SiteCameraState.Enabling);

			// Stays true only while the name-service step runs, so an HTTP 500 is treated
			// specially only for that step.
			var enabling = true;
			// Set by every catch that falls through to the retry handling below; cancellation
			// returns before it is needed.
			SiteCameraState failedState;
			try
			{
				await this.EnableTelvonexNSAsync(camera, ct);
				enabling = false;
				await this.gatewayService.EnableNATTraversalAsync(camera, ct);
				await this.dynamicDnsService.RegisterCameraAsync(camera.SerialNumber, credentials, ct);
				NotifyStatus(camera.SerialNumber, SiteCameraState.CameraParametersEnabled);
				this.cameraStateNotifyingService.StartNotifying(camera);
				return;
			}
			catch (HttpTimeoutException e)
			{
				Log.Warn("Timeout when camera contacts MyTelvonex: {0}, {1}", camera, e);
				failedState = SiteCameraState.CameraMyTelvonexCommunicationError;
				// On the final attempt a timeout only reports the error and returns, so unlike the
				// other failures it does not roll the camera back.
				if (!retry)
				{
					NotifyStatus(camera.SerialNumber, failedState);
					return;
				}
			}
			catch (NoContactException e)
			{
				// An HTTP 500 from the camera while enabling the name service is reported as a
				// MyTelvonex communication error, since the camera reached the camera but failed
				// onward.
				if (enabling && IsInternalServerError(e))
				{
					Log.Warn("Internal error when enabling Remote Access. camera: {0}, error: {1}", camera.Id, e.Message);
					failedState = SiteCameraState.CameraMyTelvonexCommunicationError;
				}
				else
				{
					Log.Warn("Could not contact camera: {0}, {1}", camera, e);
					failedState = SiteCameraState.NoContact;
				}
			}
			catch (InvalidCredentialsException e)
			{
				Log.Warn("Invalid credentials: {0}, {1}", camera, e);
				failedState = SiteCameraState.InvalidCredentials;
			}
			catch (VapixException e)
			{
				Log.Warn("Camera error: {0}, {1}", camera, e);
				failedState = SiteCameraState.CameraError;
			}
			catch (InvalidCredentialsWebException e)
			{
				Log.Warn("Invalid credentials when contacting MyTelvonex: {0}, {1}", camera, e);
				failedState = SiteCameraState.InvalidCredentialsMyTelvonex;
			}
			catch (NoContactWebException e)
			{
				Log.Warn("Could not contact MyTelvonex: {0}, {1}", camera, e);
				failedState = SiteCameraState.NoContactMyTelvonex;
			}
			catch (TelvonexWebException e)
			{
				Log.Warn("Communication failed: {0}, {1}", camera, e);
				failedState = SiteCameraState.CommunicationError;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is neither retried nor rolled back.
				Log.Info("Canceled {0}", camera);
				NotifyStatus(camera.SerialNumber, SiteCameraState.Canceled);
				return;
			}

			if (!retry)
			{
				// The failure state is passed as the target state, so the camera ends up showing
				// why enabling failed rather than Disabled. The rollback itself is not retried.
				await this.DisableCameraAsync(camera, failedState, ct, retry: false);
				return;
			}

			// retry
			Log.Info("Retrying to enable remote access for: {0}", camera);
			// The nested call has retry false, so at most two attempts are made in total.
			await EnableInternetCameraAccessAsync(camera, credentials, ct, retry: false);
		}

		/// <summary>
		/// Disabling is reported before the work starts. The task is returned without awaiting, so
		/// failures surface to whoever awaits it.
		/// </summary>
		public Task DisableInternetCameraAccessAsync(Camera camera, CancellationToken ct, bool retry = true)
		{
			Parameter.RequiresNotNull(camera, "DisableInternetCameraAccessAsync");

			NotifyStatus(camera.SerialNumber, SiteCameraState.Disabling);
			return this.DisableCameraAsync(camera, SiteCameraState.Disabled, ct, retry);
		}

		/// <summary>
		/// The state argument is what gets reported if both disable steps succeed. The notifier is
		/// stopped before any network call. Exceptions are converted into states, so the gateway
		/// step still runs after the name-service step fails.
		/// </summary>
		private async Task DisableCameraAsync(Camera camera, SiteCameraState state, CancellationToken ct, bool retry = true)
		{
			this.cameraStateNotifyingService.StopNotifying(camera.SerialNumber);

			SiteCameraState telvonexDisablingState = await HandleExceptionsAsync(
				this.telvonexNSService.DisableTelvonexNSAsync(camera, ct), 
				camera, 
				state);

			SiteCameraState gatewayDisablingState = await HandleExceptionsAsync(
				this.gatewayService.DisableNATTraversalAsync(camera, ct), 
				camera, 
				state);

			// Example: with state Disabled, suppose the name service throws NoContactException and
			// the gateway succeeds. NoContact is reported, the method waits one second, and then
			// reruns both steps once with retry false.
			if (retry && (telvonexDisablingState != state || gatewayDisablingState != state))
			{
				NotifyStatus(camera.SerialNumber,
					telvonexDisablingState != state
					? telvonexDisablingState
					: gatewayDisablingState);

				Log.Info("Retrying to disable remote access for: {0}", camera);

				try
				{
					// Cancellation during the delay or the rerun reports Canceled. The rerun does
					// its own final reporting and synchronization, which is why this path returns
					// early.
					await this.timeSource.DelayAsync(this.retryDelay, ct);
					await this.DisableCameraAsync(camera, state, ct, retry: false);
					return;
				}
				catch (OperationCanceledException)
				{
					Log.Info("Canceled {0}", camera);
					NotifyStatus(camera.SerialNumber, SiteCameraState.Canceled);
					return;
				}
			}

			// Update camera status
			NotifyStatus(camera.SerialNumber,
				telvonexDisablingState != state
				? telvonexDisablingState
				: gatewayDisablingState);
			// Update site camera states
			this.internetSiteSyncService.SynchronizeAsync().FailOnFaulted();
		}

		/// <summary>
		/// The caller has already started the task; this awaits it and returns initialState on
		/// success or a mapped failure state. Exception types not caught here propagate to the
		/// caller.
		/// </summary>
		private static async Task<SiteCameraState> HandleExceptionsAsync(Task task, Camera camera, SiteCameraState initialState)
		{
			try
			{
				await task;
				return initialState;
			}
			catch (NoContactException e)
			{
				// An HTTP 500 here is reported as a MyTelvonex communication error rather than lost
				// contact.
				if (IsInternalServerError(e))
				{
					Log.Warn("Error when disabling Remote Access. camera: {0}, error: {1}", camera.Id, e.Message);
					return SiteCameraState.CameraMyTelvonexCommunicationError;
				}
				Log.Warn("Could not contact camera: {0}, {1}", camera, e);
				return SiteCameraState.NoContact;
			}
			catch (InvalidCredentialsException e)
			{
				Log.Warn("Invalid credentials: {0}, {1}", camera, e);
				return SiteCameraState.InvalidCredentials;
			}
			catch (VapixException e)
			{
				Log.Warn("Camera error: {0}, {1}", camera, e);
				return SiteCameraState.CameraError;
			}
			catch (OperationCanceledException)
			{
				Log.Info("Canceled {0}", camera);
				return SiteCameraState.Canceled;
			}
		}

		/// <summary>
		/// Always disables and then enables, so a name service that is already on is switched off
		/// and on again. A failure in the disable call counts as an enabling failure, because the
		/// enabling flag is still set.
		/// </summary>
		private async Task EnableTelvonexNSAsync(Camera camera, CancellationToken ct)
		{
			await this.telvonexNSService.DisableTelvonexNSAsync(camera, ct);
			await this.telvonexNSService.EnableTelvonexNSAsync(camera, ct);
		}

		/// <summary>
		/// Wraps the serial number and state in an InternetAccessCameraState for the status
		/// service.
		/// </summary>
		private void NotifyStatus(string serialNumber, SiteCameraState cameraState)
		{
			var internetAccessCameraState = new InternetAccessCameraState(serialNumber, cameraState);
			this.internetCameraStatusService.NotifyStatus(internetAccessCameraState);
		}

		/// <summary>
		/// Returns true only when the inner exception is a WebException whose response is an
		/// HttpWebResponse with status 500. A WebException with no response, or an inner exception
		/// of another type, gives false.
		/// </summary>
		private static bool IsInternalServerError(VapixException e)
		{
			if (e.InnerException != null)
			{
				var webException = e.InnerException as WebException;
				if (webException != null)
				{
					var webResponse = webException.Response as HttpWebResponse;

					if (webResponse != null &&
					    webResponse.StatusCode == HttpStatusCode.InternalServerError)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
