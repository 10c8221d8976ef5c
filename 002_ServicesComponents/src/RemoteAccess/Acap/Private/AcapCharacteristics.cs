namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;

    /// <summary>
    ///     What a camera's architecture and embedded development version allow: whether the add-on
    ///     runs there, whether the camera lists applications with their state, and which of the
    ///     packages the client carries fits it.
    /// </summary>
    public abstract class AcapCharacteristics
    {
        /// <summary>The version of the add-on packages the client carries.</summary>
        private static readonly Version BundledVersion = new Version(2, 1);

        private const double MinimumEmbeddedVersion = 1.4;
        private const double ApplicationListV2EmbeddedVersion = 2.0;

        private readonly string architecture;
        private readonly double embeddedVersion;

        protected AcapCharacteristics(string architecture, double embeddedVersion)
        {
            this.architecture = architecture;
            this.embeddedVersion = embeddedVersion;
        }

        public bool SupportsRemoteAccessAcap
        {
            get { return this.architecture != null && this.embeddedVersion >= MinimumEmbeddedVersion; }
        }

        public bool CanListV2Applications
        {
            get { return this.SupportsRemoteAccessAcap && this.embeddedVersion >= ApplicationListV2EmbeddedVersion; }
        }

        public Version BundledRemoteAccessApplicationVersion
        {
            get { return BundledVersion; }
        }

        /// <summary>Gives the name of the package resource, e.g. "RemoteAccess_armv7hf.eap"; throws <see cref="NotSupportedException" /> where the add-on does not run.</summary>
        public string GetRemoteAccessFileName()
        {
            if (!this.SupportsRemoteAccessAcap)
            {
                throw new NotSupportedException("No Remote Access ACAP for this camera");
            }

            return "RemoteAccess_" + this.architecture + ".eap";
        }
    }

    /// <summary>
    ///     The add-on's package could not be read.
    /// </summary>
    [Serializable]
    public class AcapFileException : Exception
    {
        public AcapFileException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
