namespace Services.Components.MotionDetection.Vmd.Private
{
    /// <summary>
    /// Class containing vapix parameters for communicating motion detection settings with camera.
    /// </summary>
    internal static class VapixParameters
    {
        /// <summary>
        /// The group name to fetch motion detection from
        /// </summary>
        internal const string MotionDetectionGroup = "Motion";

        /// <summary>
        /// The name template for all motion detection windows, containing all data/parameters
        /// </summary>
        internal const string MotionDetectionTemplate = "motion";

        /// <summary>
        /// The name template for adding motion detection window.
        /// </summary>
        internal const string MotionDetectionAddTemplate = "Motion.M.";

        /// <summary>
        /// The identifier for a single motion window.
        /// </summary>
        internal const string MotionDetectionIdPrefix = "Motion.M";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection Name
        /// </summary>
        internal const string MotionDetectionNameParameter = "Name";

        /// <summary>
        /// The parameter String used in vapix request to give NetworkCamera source the motion detection concerns
        /// </summary>
        internal const string MotionDetectionImageSourceParameter = "ImageSource";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection left position
        /// </summary>
        internal const string MotionDetectionLeftParameter = "Left";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection right position
        /// </summary>
        internal const string MotionDetectionRightParameter = "Right";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection top position
        /// </summary>
        internal const string MotionDetectionTopParameter = "Top";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection bottom position
        /// </summary>
        internal const string MotionDetectionBottomParameter = "Bottom";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection window type
        /// </summary>
        internal const string MotionDetectionWindowTypeParameter = "WindowType";
        
        /// <summary>
        /// The parameter String used in vapix request to give motion detection sensitivity
        /// </summary>
        internal const string MotionDetectionSensitivityParameter = "Sensitivity";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection history
        /// </summary>
        internal const string MotionDetectionHistoryParameter = "History";

        /// <summary>
        /// The parameter String used in vapix request to give motion detection object size
        /// </summary>
        internal const string MotionDetectionObjectSizeParameter = "ObjectSize";

        /// <summary>
        /// The parameter value used in vapix request to include motion detection window type
        /// </summary>
        internal const string MotionDetectionWindowTypeIncludeValue = "include";

        /// <summary>
        /// The parameter value used in vapix request to exclude motion detection window type
        /// </summary>
        internal const string MotionDetectionWindowTypeExcludeValue = "exclude";
    }
}
