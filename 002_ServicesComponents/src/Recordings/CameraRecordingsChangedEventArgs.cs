/*
 * Event data that carries a camera Guid and a DateTimeInterval; both are set only in the
 * constructor, and nothing else in the class changes them.
 */
using System;

namespace Services.Components.Recordings
{
    public class CameraRecordingsChangedEventArgs : EventArgs
    {
        public CameraRecordingsChangedEventArgs(Guid cameraId, DateTimeInterval searchInterval)
        {
            CameraId = cameraId;
            SearchInterval = searchInterval;
        }

        public Guid CameraId { get; private set; }

        public DateTimeInterval SearchInterval { get; private set; }
    }
}
