/*
 * Holds the outcome of one camera's recording search: the camera, the interval searched, a result
 * type and the recordings found. One constructor records a status with an empty list, and the
 * other records Ok with a list the caller supplies.
 */
namespace Services.Components.Recordings
{
    using System.Collections.Generic;
    using Telvonex.Core.Contracts;
    using Cameras;

    public class RecordingSearchResult
    {
        /// <summary>
        /// Used for failure outcomes and for an Ok result with nothing to report; FoundRecordings
        /// gets a new empty list so callers can iterate it without a null check.
        /// </summary>
        public RecordingSearchResult(CameraId cameraId, DateTimeInterval searchInterval, SearchResultType resultType)
        {
            Parameter.RequiresNotNull(searchInterval);
            this.CameraId = cameraId;
            this.SearchInterval = searchInterval;
            this.ResultType = resultType;
            this.FoundRecordings = new List<Recording>();
        }

        /// <summary>
        /// The result type is fixed to Ok, and the passed list is stored as the same reference.
        /// </summary>
        public RecordingSearchResult(CameraId cameraId, DateTimeInterval searchInterval, IList<Recording> recordings)
        {
            Parameter.RequiresNotNull(searchInterval);
            Parameter.RequiresNotNull(recordings);

            this.CameraId = cameraId;
            this.SearchInterval = searchInterval;
            this.ResultType = SearchResultType.Ok;
            this.FoundRecordings = recordings;
        }

        public CameraId CameraId { get; private set; }

        public SearchResultType ResultType { get; private set; }

        public IList<Recording> FoundRecordings { get; private set; }

        public DateTimeInterval SearchInterval { get; private set; }
    }
}
