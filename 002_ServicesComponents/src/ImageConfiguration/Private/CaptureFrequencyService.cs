/*
 * Ensures a camera's capture frequency matches the mains frequency of a geo id, and writes it at
 * most once per device. SetCaptureFrequencyAsync reads two parameters from the device.
 * CreateCaptureFrequencyParameters and GetCaptureFrequencyParameters then decide what to write,
 * and SetParametersAsync sends it. Between those steps, a null NameValueCollection means nothing
 * should be written: the device lacks the flag, the flag already says yes, or the region mixes 50
 * Hz and 60 Hz.
 */
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Services.Components.ImageConfiguration.Private
{
    internal class CaptureFrequencyService : ICaptureFrequencyService
    {
        private const string Frequency50Hz = "50Hz";
        private const string Frequency60Hz = "60Hz";
        private const string Yes = "yes";

        private readonly IParamClient paramClient;

        private readonly IPowerLineFrequency powerLineFrequency;
        /// <summary>
        /// Built once in the constructor and reused for every read: the flag that records whether
        /// the frequency was set, and the frequency of image source 0.
        /// </summary>
        private readonly List<string> parameterRequest;

        public CaptureFrequencyService(IParamClient paramClient, IPowerLineFrequency powerLineFrequency)
        {
            this.paramClient = paramClient;
            this.powerLineFrequency = powerLineFrequency;

            parameterRequest = new List<string>
            {
                Telvonex.Vapix.Parameters.System.CaptureFrequencySet,
                ImageSource.I(0).CaptureFrequency
            };
        }

        public Task SetCaptureFrequencyAsync(VapixDevice device, int geoId)
        {
            Log.Info("Checking CaptureFrequency for device {0}:{1}", device.Address, device.Port);

            // Each Then step consumes the previous result, so the write happens only after the
            // read and the decision.
            return paramClient
                .GetParametersAsync(device, parameterRequest)
                .Then(response => CreateCaptureFrequencyParameters(response, geoId))
                .Then(parameters => SetParametersAsync(device, parameters));
        }

        private static bool HasCaptureFrequencyParameter(NameValueCollection parameters)
        {
            // A missing or whitespace flag value is taken to mean the device has no capture
            // frequency settings.
            return !string.IsNullOrWhiteSpace(parameters[Telvonex.Vapix.Parameters.System.CaptureFrequencySet]);
        }

        private static bool IsCaptureFrequencyParameterSet(string value)
        {
            // The comparison ignores case, so "YES" or "Yes" also counts as set.
            return string.Equals(value, Yes, StringComparison.OrdinalIgnoreCase);
        }

        private NameValueCollection CreateCaptureFrequencyParameters(NameValueCollection response, int geoId)
        {
            if (!HasCaptureFrequencyParameter(response))
            {
                Log.Info("Could not find CaptureFrequency parameters, device might be an encoder.");
                return null;
            }

            return GetCaptureFrequencyParameters(response, geoId);
        }

        private NameValueCollection GetCaptureFrequencyParameters(NameValueCollection response, int geoId)
        {
            // Once the flag reads yes, the stored frequency is left alone, even if the geo id now
            // maps to another frequency.
            if (IsCaptureFrequencyParameterSet(response[Telvonex.Vapix.Parameters.System.CaptureFrequencySet]))
            {
                Log.Info("CaptureFrequency already set.");
                return null;
            }

            switch (powerLineFrequency.GetFrequency(geoId))
            {
                case RegionFrequency.AC50Hz:
                    Log.Info("CaptureFrequency will be set to: {0}", Frequency50Hz);

                    // The flag is written together with the frequency, so the next call finds it
                    // set and returns null at the check above.
                    return new NameValueCollection
                        {
                            {Telvonex.Vapix.Parameters.System.CaptureFrequencySet, Yes},
                            {ImageSource.I(0).CaptureFrequency, Frequency50Hz}
                        };

                case RegionFrequency.AC60Hz:
                    Log.Info("CaptureFrequency will be set to: {0}", Frequency60Hz);
                    return new NameValueCollection
                        {
                            {Telvonex.Vapix.Parameters.System.CaptureFrequencySet, Yes},
                            {ImageSource.I(0).CaptureFrequency, Frequency60Hz}
                        };

                // Reached for AC50And60Hz, where no single frequency can be chosen.
                default:
                    Log.Info("CaptureFrequency not set: Region (geo id: {0}) with mixed AC frequency", geoId);
                    return null;
            }
        }

        private Task SetParametersAsync(VapixDevice device, NameValueCollection parameters)
        {
            // A null from the decision steps ends here with a log line and no request to the
            // device.
            if (parameters == null)
            {
                Log.Info("Capture frequency not set on device: {0}:{1}", device.Address, device.Port);
                return TaskBuilder.FromIsCompleted();
            }

            Log.Info("Setting capture frequency on device: {0}:{1}", device.Address, device.Port);
            return paramClient.SetParametersAsync(device, parameters);
        }
    }
}
