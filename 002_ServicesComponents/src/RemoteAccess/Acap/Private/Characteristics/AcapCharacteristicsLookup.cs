/*
 * Reads a camera's processor architecture and embedded development version parameters and chooses
 * the AcapCharacteristics subclass that matches them. A missing parameter or a version that does
 * not parse as a number gives UnknownArchitectureCharacteristics. Otherwise the architecture text
 * is searched for known substrings, and the parsed version is passed to the chosen subclass.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters;
using Services.Components.Cameras;
using Services.Extensions;

namespace Services.Components.RemoteAccess.Acap.Private.Characteristics
{
    internal class AcapCharacteristicsLookup : IAcapCharacteristicsLookup
    {
        #region Fields

        private readonly IParamClient paramClient;

        /// <summary>
        /// Both parameters are requested in one call, and each value is read back from the result
        /// by the same name.
        /// </summary>
        private readonly string[] vapixParameters =
        {
            Properties.System.Architecture,
            Properties.EmbeddedDevelopment.Version
        };

        #endregion

        #region Initialization

        public AcapCharacteristicsLookup(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }

        #endregion

        #region Methods

        
        public async System.Threading.Tasks.Task<AcapCharacteristics> GetAcapCharacteristicsAsync(Camera camera, System.Threading.CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);
            var resultParameters = await paramClient.GetParametersAsync(CameraConvert.ToVapixDevice(camera), vapixParameters, ct);
            return ParseParameterResult(resultParameters, camera);
        }

        private static AcapCharacteristics ParseParameterResult(NameValueCollection resultParameters, Camera camera)
        {
            string architecture = resultParameters[Properties.System.Architecture];
            string embeddedDevelopmentVersion = resultParameters[Properties.EmbeddedDevelopment.Version];
            // A parameter absent from the result reads as null from the NameValueCollection, and
            // either one missing is enough to give the unknown case.
            if (architecture == null || embeddedDevelopmentVersion == null)
            {
                return new UnknownArchitectureCharacteristics();
            }

            double embeddedVersion;
            // The invariant culture makes the dot the decimal separator on every machine, so a
            // value such as "2.1" parses as 2.1.
            if (double.TryParse(embeddedDevelopmentVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out embeddedVersion))
            {
                return ParseArchitecture(architecture, embeddedVersion);
            }

            Log.Warn("Failed to parse the embedded development version from {0}. ", camera);
            
            return new UnknownArchitectureCharacteristics();
        }

        private static AcapCharacteristics ParseArchitecture(string architecture, double embeddedVersion)
        {
            // Checks run in this order and the first match wins, case-insensitively; for example
            // "ARMv7hf" contains "armv7" and gives ArmV7AcapCharacteristics.
            if (architecture.Contains("armv6", StringComparison.OrdinalIgnoreCase))
            {
                return new ArmV6AcapCharacteristics(embeddedVersion);
            }

            if (architecture.Contains("armv7", StringComparison.OrdinalIgnoreCase))
            {
                return new ArmV7AcapCharacteristics(embeddedVersion);
            }

            if (architecture.Contains("mips", StringComparison.OrdinalIgnoreCase))
            {
                return new MipsAcapCharacteristics(embeddedVersion);
            }

            if (architecture.Contains("cris", StringComparison.OrdinalIgnoreCase))
            {
                return new CrisAcapCharacteristics(embeddedVersion);
            }

            // Any architecture text that matches none of the four substrings ends here, even
            // though a valid version was parsed.
            return new UnknownArchitectureCharacteristics();
        }

        #endregion
    }
}
