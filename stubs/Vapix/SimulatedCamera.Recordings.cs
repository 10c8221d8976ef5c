// Stand-in state of a simulated camera (see SimulatedCameras.cs): the recordings on its disks.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Vapix.Recordings;

    public partial class SimulatedCamera
    {
        private readonly List<VapixRecording> recordings = new List<VapixRecording>();

        /// <summary>Stores a recording; its disk must be mounted.</summary>
        public void AddRecording(VapixRecording recording)
        {
            lock (this.syncRoot)
            {
                if (this.disks.All(d => d.Id != recording.DiskId || d.Status != Disks.DiskConnectionStatus.Mounted))
                {
                    throw new VapixProtocolException("No mounted disk " + recording.DiskId);
                }

                this.recordings.Add(recording);
            }
        }

        /// <summary>Gives the recordings of the mounted disks.</summary>
        public IList<VapixRecording> GetRecordings()
        {
            lock (this.syncRoot)
            {
                return this.recordings.Where(r => this.disks.Any(d => d.Id == r.DiskId && d.Status == Disks.DiskConnectionStatus.Mounted)).ToList();
            }
        }
    }
}
