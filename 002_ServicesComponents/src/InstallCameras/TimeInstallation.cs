/*
 * Configures the date and time of one camera by driving an ITimeService through a fixed sequence
 * of calls against a VapixDevice built from the camera's address, port and credentials. The sync
 * source is set to None first, then the time zone and NTP server are installed, and finally the
 * sync source is switched to NTP. VAPIX errors and cancellation reach the caller as
 * CameraInstallException.
 */
namespace Services.Components.InstallCameras
{
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Services.Components.Time;

    public class TimeInstallation : ITimeInstallation
    {
        private readonly ITimeService timeService;

        public TimeInstallation(ITimeService timeService)
        {
            Parameter.RequiresNotNull(timeService, "timeService");

            this.timeService = timeService;
        }

        public Task InstallTimeAsync(InstallCamera camera)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Configuring date and time on camera: {0}", camera);
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            // The four steps are chained with Then in this order, so the camera's sync source
            // stays None while the time zone and NTP server are being written.
            return this.timeService.SetSyncSourceToNoneAsync(device)
                .Then(() => this.timeService.InstallTimeZoneIfNotInstalledAsync(device))
                .Then(() => this.timeService.InstallNtpServerAsync(device))
                .Then(() => this.timeService.SetSyncSourceToNtpAsync(device))
                .Then(() => Log.Info("Date and time configuration finished on camera: {0}", camera))
                .Catch()
                .ExceptionAndThrow<VapixException>(e =>
                                                       {
                                                           Log.Warn("Error when asking for time on camera: {0}. Message: {1}", camera, e.Message);
                                                           // The VapixException message is only logged; the
                                                           // CameraInstallException thrown to the caller
                                                           // carries a fixed message and no inner exception.
                                                           throw new CameraInstallException("Failed to set date and time.");
                                                       })
                .Canceled(() =>
                              {
                                  throw new CameraInstallException("Canceled when setting date and time.");
                              });
        }
    }
}
