/*
 * Holds a camera's model, firmware version, supported resolutions and capability flags for
 * multiple ports, multiple views, PIR, applications and rotation. All of them are set once by the
 * constructor behind private setters.
 */
using System.Collections.Generic;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration.Cameras.Private
{
    internal class CameraConfigurationInfo
    {
        /// <summary>
        /// The parameter names differ from the property names: model, firmware, isPirSupported and
        /// isApplicationSupported fill ModelName, FirmwareVersion, HasPirSupport and
        /// HasApplicationSupport.
        /// </summary>
        public CameraConfigurationInfo(string model, string firmware, IEnumerable<Resolution> resolutions, bool isMultiplePortDevice, bool isMultipleViewDevice, bool isPirSupported, bool isApplicationSupported, bool isRotationSupported)
        {
            ModelName = model;
            FirmwareVersion = firmware;
            // The sequence reference is stored as given, so later changes to the underlying
            // collection show through this property.
            Resolutions = resolutions;
            IsMultiplePortDevice = isMultiplePortDevice;
            IsMultipleViewDevice = isMultipleViewDevice;
            HasPirSupport = isPirSupported;
            HasApplicationSupport = isApplicationSupported;
            IsRotationSupported = isRotationSupported;
        }
        public string ModelName { get; private set; }

        public string FirmwareVersion { get; private set; }

        public IEnumerable<Resolution> Resolutions { get; private set; }

        public bool IsMultiplePortDevice { get; private set; }

        public bool IsMultipleViewDevice { get; private set; }

        public bool HasPirSupport { get; private set; }

        public bool HasApplicationSupport { get; private set; }

        public bool IsRotationSupported { get; private set; }
    }
}
