namespace Services.Components.Time
{
    #region Namespace Directives

    using System.Collections.Generic;
    using System.Linq;

    using Services.Components.Cameras;
    using Services.Components.Time.Private;

    #endregion

    /// <summary>
    /// Summarises per-device outcomes of one clock synchronisation run.
    /// </summary>
    public class TimeSyncResult
    {
        #region Constants and Fields

        private readonly IEnumerable<DeviceTimeSyncResult> deviceTimeSyncResults;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="TimeSyncResult" /> class.
        /// </summary>
        public TimeSyncResult()
        {
            this.deviceTimeSyncResults = new List<DeviceTimeSyncResult>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSyncResult"/> class.
        /// </summary>
        /// <param name="deviceTimeSyncResults">
        /// The device time sync results.
        /// </param>
        internal TimeSyncResult(IEnumerable<DeviceTimeSyncResult> deviceTimeSyncResults)
        {
            // The sequence is held as given rather than copied; both properties enumerate it again
            // on every access.
            this.deviceTimeSyncResults = deviceTimeSyncResults;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Gets a value indicating whether this instance is successful.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is successful; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccessful
        {
            // All returns true on an empty sequence, so a result with no device entries, as from
            // the parameterless constructor, reports success.
            get { return this.deviceTimeSyncResults.All(result => result.Result == SyncResult.Ok); }
        }

        #endregion

        /// <summary>
        ///   Gets a collection of all failed cameras
        /// </summary>
        public IEnumerable<Camera> FailedCameras
        {
            get
            {
                // Evaluated lazily on each enumeration, so it reflects the held sequence as it is
                // when enumerated. Every result not equal to Ok counts as a failure, and a camera
                // appears once per failed result.
                return this.deviceTimeSyncResults.Where(result => result.Result != SyncResult.Ok).Select(result => result.Camera);
            }
        }
    }
}
