namespace Tests.Services.RemoteAccess
{
    using System.Collections.Generic;
    using System.Net;

    using global::Services.Components.Cameras;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Parameters;

    /// <summary>
    ///     Simulated ARMv7 cameras at port 8080 of a loopback address of the test's own, where the
    ///     remote-access add-on answers its setup once started.
    /// </summary>
    internal static class AddOnCameras
    {
        /// <summary>Adds the camera, with the add-on at the version installed and running when one is given.</summary>
        public static Camera Add(string address, string serialNumber, string addOnVersion = null, string architecture = "armv7hf")
        {
            var simulated = SimulatedCameras.Add(address, 8080, serialNumber, "TQ-1", "pw");
            simulated.SetParameters(new Dictionary<string, string> { { Properties.System.Architecture, architecture }, { Properties.EmbeddedDevelopment.Version, "2.10" } });
            if (addOnVersion != null)
            {
                simulated.InstallApplication(SimulatedCamera.RemoteAccessApplication, addOnVersion);
                simulated.RunApplication(SimulatedCamera.RemoteAccessApplication, true);
            }

            return new Camera(CameraId.NewId(), serialNumber, address, 8080, serialNumber, new NetworkCredential("root", "pw"), 0);
        }
    }
}
