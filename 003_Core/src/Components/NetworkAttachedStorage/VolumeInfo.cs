namespace Core.Components.NetworkAttachedStorage
{
    using Telvonex.Core.Contracts;

    /// <summary>
    /// Volume info class.
    /// </summary>
    public class VolumeInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeInfo" /> class.
        /// </summary>
        /// <param name="volumeId">
        /// The volume id.
        /// </param>
        /// <param name="freeSizeMB">
        /// The free size MB.
        /// </param>
        /// <param name="totalSizeMB">
        /// The total size MB.
        /// </param>
        public VolumeInfo(string volumeId, int freeSizeMB, int totalSizeMB)
        {
            Parameter.RequiresNotNullOrWhiteSpace(volumeId, nameof(volumeId));

            this.VolumeId = volumeId;
            this.FreeSizeMB = freeSizeMB;
            this.TotalSizeMB = totalSizeMB;
        }

        /// <summary>
        /// Gets Volume Id.
        /// </summary>
        public string VolumeId { get; private set; }

        /// <summary>
        /// Gets Free Size MB.
        /// </summary>
        public int FreeSizeMB { get; private set; }

        /// <summary>
        /// Gets Total Size MB.
        /// </summary>
        public int TotalSizeMB { get; private set; }
    }
}
