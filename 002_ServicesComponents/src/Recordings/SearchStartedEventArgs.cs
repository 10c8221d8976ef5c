/*
 * Event data for a search that has started: a map from camera id to that camera's result task,
 * plus the shared search time and interval. The tasks may still be running when the event is
 * raised, so subscribers await them or attach continuations themselves.
 */
namespace Services.Components.Recordings
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Cameras;

    public class SearchStartedEventArgs : EventArgs
    {
        public SearchStartedEventArgs(
            IDictionary<CameraId, Task<RecordingSearchResult>> searchResultTasks,
            DateTime searchTime,
            DateTimeInterval searchInterval)
        {
            this.SearchResultTasks = searchResultTasks;
            this.SearchTime = searchTime;
            this.SearchInterval = searchInterval;
        }

        public IDictionary<CameraId, Task<RecordingSearchResult>> SearchResultTasks { get; private set; }

        public DateTime SearchTime { get; private set; }

        public DateTimeInterval SearchInterval { get; private set; }
    }
}
