/*
 * Holds an immutable status report for one camera's search over an interval, with a scheduler
 * result that defaults to None. No argument is validated.
 */
namespace Services.Components.Playback
{
    using Services.Components;
    using Services.Components.Cameras;
    using Services.Components.Recordings;
    using System;

    /// <summary>
    /// Event arguments for the event raised when the status of a search is updated.
    /// </summary>
    public class SearchStatusEventArgs : EventArgs
    {
        public SearchStatusEventArgs(CameraId cameraId, SearchStatus searchStatus, DateTimeInterval searchInterval, SchedulerResult searchResultType = SchedulerResult.None)
        {
            CameraId = cameraId;
            SearchStatus = searchStatus;
            SearchInterval = searchInterval;
            SchedulerResult = searchResultType;
        }

        public CameraId CameraId { get; private set; }

        public SearchStatus SearchStatus { get; private set; }

        public DateTimeInterval SearchInterval { get; private set; }

        public SchedulerResult SchedulerResult { get; private set; }
    }
}
