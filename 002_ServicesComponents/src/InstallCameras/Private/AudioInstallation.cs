/*
 * Turns on AAC audio encoding for a camera being installed. One get request reads both the
 * supported audio formats and the number of audio sources. Only when "aac" appears among the
 * formats does a set request switch every source's encoding to AAC. A VapixException from either
 * request is logged as a warning and swallowed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters;

namespace Services.Components.InstallCameras.Private
{
    internal class AudioInstallation : IAudioInstallation
    {
        private const string Aac = "aac";
        private const char EncoderSeparator = ',';

        private readonly Telvonex.Vapix.Param.IParamClient paramClient;

        public AudioInstallation(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }
        
        public async Task InstallAudioAsync(InstallCamera camera)
        {
            try
            {
                // Both keys go in one request, so the single response serves the AAC check and
                // then supplies the source count used to build the set request.
                var parameters = BuildGetParameters();
                var vapixDevice = CreateVapixDevice(camera);

                var response = await this.paramClient.GetParametersAsync(vapixDevice, parameters);
                if (HasAacEncoder(response))
                {
                    var data = BuildSetAacAudioParameters(response);
                    await this.paramClient.SetParametersAsync(vapixDevice, data);
                }
            }
            catch (VapixException ex)
            {
                Log.Warn("Failed to enable AAC audio - continuing installation anyway, {0}", ex);
            }
        }

        private static bool HasAacEncoder(NameValueCollection response)
        {
            var supported = response[Properties.Audio.Format];
            // A missing or blank format value counts as no AAC support, so nothing is written to
            // the camera.
            if (string.IsNullOrWhiteSpace(supported))
            {
                Log.Info("Could not get encoders");
                return false;
            }

            var encoders = supported.Split(EncoderSeparator);
            // The formats are split on commas and compared exactly and case-sensitively. For
            // example "g711,aac,g726" gives true, but "AAC" or "g711, aac" (note the leading
            // space) gives false.
            return encoders.Any(e => e.Equals(Aac));
        }

        private static VapixDevice CreateVapixDevice(InstallCamera installCamera)
        {
            return new VapixDevice(installCamera.Address, installCamera.Port, installCamera.Credentials, VapixSecurityMode.Default);
        }

        private static NameValueCollection BuildSetAacAudioParameters(NameValueCollection response)
        {
            int numberOfSources;
            // A missing or non-numeric count throws, and so does a count of zero, so a set request
            // is never sent with no keys.
            if (!int.TryParse(response[AudioSource.NbrOfSources], out numberOfSources))
            {
                throw new VapixProtocolException("Error when parsing number of audio sources.", null);
            }

            if (numberOfSources == 0)
            {
                throw new VapixProtocolException("No audio sources found!", null);
            }

            var nameValueCollection = new NameValueCollection();
            // For example, a count of 2 adds the encoding keys of sources 0 and 1, each set to
            // "aac".
            for (var i = 0; i < numberOfSources; i++)
            {
                nameValueCollection.Add(AudioSource.A(i).AudioEncoding, Aac);
            }

            return nameValueCollection;
        }

        private static string[] BuildGetParameters()
        {
            return new[]
            {
                Properties.Audio.Format, 
                AudioSource.NbrOfSources
            };
        }
    }
}
