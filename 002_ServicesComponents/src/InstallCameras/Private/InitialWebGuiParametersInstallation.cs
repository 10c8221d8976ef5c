/*
 * Brings a newly installed camera's setup flags and mounting tilt to their done state through the
 * camera's parameter API. SetParametersAsync builds one device from the install data and reads the
 * capture-mode and root-password flags in a single call. It passes those values and the requested
 * tilt to BuildSetParameters, which decides what to write, and one write call sends the result. A
 * read failure ends the method at once, while a write failure is logged and the method still goes
 * on to the closing pause.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Services.Components.CameraCapabilities;

namespace Services.Components.InstallCameras.Private
{
    using Telvonex.Vapix.Parameters;

    /// <summary>
    /// Reads the camera's setup flags once after install and writes back only the ones still set to
    /// "no", plus the mounting orientation when it is known.
    /// </summary>
    internal class InitialWebGuiParametersInstallation : IInitialWebGuiParametersInstallation
    {
        /// <summary>
        /// Pause awaited after the write step, whether the write succeeded or was logged as failed;
        /// both early returns skip it.
        /// </summary>
        private static readonly TimeSpan WorkaroundDelay = TimeSpan.FromSeconds(5);
        private const string Yes = "yes";
        private const string No = "no";

        private readonly IParamClient paramClient;
        private readonly ITimeSource timeSource;

        public InitialWebGuiParametersInstallation(IParamClient paramClient, ITimeSource timeSource)
        {
            this.paramClient = paramClient;
            this.timeSource = timeSource;
        }

        public async Task SetParametersAsync(InstallCamera installCamera)
        {
            var vapixDevice = CreateVapixDevice(installCamera);

            NameValueCollection parameters;
            try
            {
                // Only the two flags named in BuildGetParameters are read. The orientation flag is
                // not read, so it is written whenever a tilt is given.
                parameters = await paramClient.GetParametersAsync(vapixDevice, BuildGetParameters());
            }
            catch (VapixException exception)
            {
                Log.Warn("Failed to get web gui initial parameters {0}", exception);
                return;
            }

            try
            {
                var setParameters = BuildSetParameters(installCamera.TiltOrientation, parameters);
                // An empty collection means neither flag read "no" and the tilt is NotApplicable.
                // The method then returns with no write call and no pause.
                if (!setParameters.AllKeys.Any())
                {
                    Log.Info("No parameters to set");
                    return;
                }

                await paramClient.SetParametersAsync(vapixDevice, setParameters);
                Log.Info("Parameters set");
            }
            catch (VapixException exception)
            {
                Log.Warn("Failed to set web gui initial parameters {0}", exception);
            }

            await timeSource.DelayAsync(WorkaroundDelay);
            Log.Info("Set parameters done");
        }

        private static NameValueCollection BuildSetParameters(TiltOrientation tiltOrientation, NameValueCollection parameters)
        {
            var setParameters = new NameValueCollection();
            // The indexer returns null for a flag missing from the reply, which never equals "no",
            // so a missing flag is not written. For example, a reply with CaptureModeSet=no and
            // RootPwdSet=yes yields the single entry CaptureModeSet=yes.
            if (parameters[System.CaptureModeSet] == No)
            {
                setParameters.Add(System.CaptureModeSet, Yes);
            }
            if (parameters[System.RootPwdSet] == No)
            {
                setParameters.Add(System.RootPwdSet, Yes);
            }

            // A known orientation (ceiling, desk or wall) is written with its tilt and marks the
            // orientation step as done; NotApplicable leaves the camera's orientation alone.
            if (tiltOrientation != TiltOrientation.NotApplicable)
            {
                setParameters.Add(System.CameraOrientationSet, Yes);
                setParameters.Add(ImageSource.I(0).CameraTiltOrientation, ToParameter(tiltOrientation));
            }
            return setParameters;
        }

        private static VapixDevice CreateVapixDevice(InstallCamera installCamera)
        {
            return new VapixDevice(installCamera.Address, installCamera.Port, installCamera.Credentials);
        }

        private static string[] BuildGetParameters()
        {
            return new[] {System.CaptureModeSet, System.RootPwdSet};
        }

        private static string ToParameter(TiltOrientation tiltOrientation)
        {
            // Ceiling maps to -90, Desk to 90 and Wall to 0. Any other value, including
            // NotApplicable, reaches the throw; BuildSetParameters never passes NotApplicable
            // because it checks for it first.
            switch (tiltOrientation)
            {
                case TiltOrientation.Ceiling: return "-90";
                case TiltOrientation.Desk: return "90";
                case TiltOrientation.Wall: return "0";
            }
            throw Asserter.FailException("Unsupported tilt orientation {0}", tiltOrientation);
        }
    }
}
