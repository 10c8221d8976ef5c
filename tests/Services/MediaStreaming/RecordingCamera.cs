/*
 * Supplies the recording id, start time and admin credentials that streaming tests share. Add
 * registers a factory camera on the given port and adds one completed SD-card recording that runs
 * from Start to two seconds later, with 160x90 video at the 10:1 rate.
 */
namespace Tests.Services.MediaStreaming
{
    using System;
    using System.Net;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Recordings;

    /// <summary>
    ///     A factory camera whose SD card holds a two-second recording of 160x90 pictures at 10 fps.
    /// </summary>
    internal static class RecordingCamera
    {
        public const string RecordingId = "20240501_120000_ABCD";

        public static readonly DateTime Start = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        public static readonly NetworkCredential Credentials = new NetworkCredential(SimulatedCamera.AdminUserName, "pass");

        public static SimulatedCamera Add(int port, string serialNumber)
        {
            var camera = TestCameras.AddFactoryCamera(port, serialNumber);
            // The end time Start plus two seconds gives the two-second length that tests slice
            // intervals from.
            camera.AddRecording(new VapixRecording(RecordingId, SimulatedCamera.SdCardDiskId, "Continuous", 0, Start, null, Start.AddSeconds(2), RecordingStatus.Completed, false, new VideoInfo(160, 90, "10:1")));
            return camera;
        }
    }
}
