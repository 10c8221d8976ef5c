/*
 * Pairs one camera's continuous and motion record configurations in a holder set only through its
 * constructor.
 */
using Services.Components.RecordConfiguration;

namespace Services.Components.Configuration.Cameras.Private
{
    internal class RecordConfigurationInfo
    {
        /// <summary>
        /// Neither argument is checked, so either configuration may be null.
        /// </summary>
        public RecordConfigurationInfo(CameraRecordConfiguration continuousRecordConfiguration, CameraRecordConfiguration motionRecordConfiguration)
        {
            ContinuousRecordConfiguration = continuousRecordConfiguration;
            MotionRecordConfiguration = motionRecordConfiguration;
        }

        public CameraRecordConfiguration ContinuousRecordConfiguration { get; private set; }

        public CameraRecordConfiguration MotionRecordConfiguration { get; private set; }
    }
}
