/*
 * Fixes the architecture name for each camera family. The base class uses that name to decide
 * add-on support and to build the package resource name; for example, ArmV7 with embedded version
 * 2.0 gives "RemoteAccess_armv7hf.eap" and can list v2 applications.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Characteristics
{
    /// <summary>ARMv6 cameras.</summary>
    public class ArmV6AcapCharacteristics : AcapCharacteristics
    {
        /// <summary>
        /// Even with a known architecture, an embedded version below 1.4 means
        /// SupportsRemoteAccessAcap is false and GetRemoteAccessFileName throws.
        /// </summary>
        public ArmV6AcapCharacteristics(double embeddedVersion)
            : base("armv6", embeddedVersion)
        {
        }
    }

    /// <summary>ARMv7 cameras (hard float).</summary>
    public class ArmV7AcapCharacteristics : AcapCharacteristics
    {
        /// <summary>
        /// This string becomes part of the package resource name, so changing it changes which
        /// package is looked up.
        /// </summary>
        public ArmV7AcapCharacteristics(double embeddedVersion)
            : base("armv7hf", embeddedVersion)
        {
        }
    }

    /// <summary>MIPS cameras.</summary>
    public class MipsAcapCharacteristics : AcapCharacteristics
    {
        public MipsAcapCharacteristics(double embeddedVersion)
            : base("mips", embeddedVersion)
        {
        }
    }

    /// <summary>CRIS cameras.</summary>
    public class CrisAcapCharacteristics : AcapCharacteristics
    {
        public CrisAcapCharacteristics(double embeddedVersion)
            : base("cris", embeddedVersion)
        {
        }
    }

    /// <summary>Cameras whose architecture or version is not known: no add-on.</summary>
    public class UnknownArchitectureCharacteristics : AcapCharacteristics
    {
        /// <summary>
        /// A null architecture with version 0 makes every support check false, so
        /// GetRemoteAccessFileName always throws NotSupportedException.
        /// </summary>
        public UnknownArchitectureCharacteristics()
            : base(null, 0)
        {
        }
    }
}
