/*
 * Reads and writes the light's parameters through the param client, addressing the camera by the
 * device that CameraConvert builds from it. Only the light at index 0 is ever used. Switching on
 * sets activation and intensity together in one request, while switching off touches activation
 * alone.
 */
namespace Services.Components.LightControl.Private
{
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;

    using Services.Components.Cameras;

    using Parameters = Telvonex.Vapix.Parameters;

    /// <summary>
    /// Works the camera's built-in light through its parameters: the light exists when the camera
    /// tells Properties.LightControl.LightControl=yes, and LightControl.L0 switches it and sets its
    /// intensity.
    /// </summary>
    internal class LightControlService : ILightControlService
    {
        private const string Yes = "yes";
        private const string No = "no";

        #region Dependencies

        private readonly IParamClient paramClient;

        #endregion

        public LightControlService(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }

        public Task TurnLightOnAsync(Camera camera, int lightLevel, CancellationToken token)
        {
            Parameter.RequiresNotNull(camera, "camera");
            // The bound is inclusive at both ends, so 0 is accepted and switches the light on at
            // the lowest intensity rather than off.
            Parameter.Requires(lightLevel >= 0 && lightLevel <= 100, "lightLevel must be 0 to 100 but was {0}", lightLevel);

            Log.Info("Turning light on at {0} on camera {1}", lightLevel, camera);
            // Both values travel in one collection, so one SetParametersAsync call both activates
            // the light and sets its intensity. The invariant culture keeps the number's text
            // independent of the user's locale.
            var parameters = new NameValueCollection
            {
                { Parameters.LightControl.L(0).Activated, Yes },
                { Parameters.LightControl.L(0).Intensity, lightLevel.ToString(CultureInfo.InvariantCulture) }
            };
            return this.paramClient.SetParametersAsync(CameraConvert.ToVapixDevice(camera), parameters, token);
        }

        public Task TurnLightOffAsync(Camera camera, CancellationToken token)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Turning light off on camera {0}", camera);
            // Only the activation is set to "no". The stored intensity is left as it was, so the
            // next switch-on overwrites it anyway.
            return this.paramClient.SetParametersAsync(CameraConvert.ToVapixDevice(camera), new NameValueCollection { { Parameters.LightControl.L(0).Activated, No } }, token);
        }

        public async Task<bool> GetLightExistsAsync(Camera camera)
        {
            Parameter.RequiresNotNull(camera, "camera");

            try
            {
                // No cancellation token is passed, so this read runs until the param client ends
                // it.
                var parameters = await this.paramClient.GetParametersAsync(CameraConvert.ToVapixDevice(camera), new[] { Parameters.Properties.LightControl.LightControl });
                // The comparison is exact and case-sensitive, so any value other than "yes",
                // including "Yes" or "no", gives false.
                return parameters[Parameters.Properties.LightControl.LightControl] == Yes;
            }
            catch (VapixProtocolException e)
            {
                // A camera that does not know the parameter has no light.
                Log.Info("No light control on camera {0}: {1}", camera, e.Message);
                return false;
            }
        }

        public async Task<bool> IsLightOnAsync(Camera camera, CancellationToken token)
        {
            Parameter.RequiresNotNull(camera, "camera");

            // Unlike GetLightExistsAsync, no exception is caught here, so a VapixProtocolException
            // reaches the caller.
            var parameters = await this.paramClient.GetParametersAsync(CameraConvert.ToVapixDevice(camera), new[] { Parameters.LightControl.L(0).Activated }, token);
            return parameters[Parameters.LightControl.L(0).Activated] == Yes;
        }
    }
}
