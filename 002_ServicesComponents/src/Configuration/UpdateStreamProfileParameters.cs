using System.Collections.Generic;
using Services.Components.Cameras;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration
{
    /// <summary>
    /// Plain settable holder with no validation, so callers must fill Camera and StreamProfiles
    /// themselves; an unset bool reads as false.
    /// </summary>
    public class UpdateStreamProfileParameters
    {
        /// <summary>
        /// The stream profiles that should be updated.
        /// </summary>
        public IEnumerable<StreamProfile> StreamProfiles
        {
            get; 
            set;
        }

        /// <summary>
        /// The camera whose stream profiles should be updated.
        /// </summary>
        public Camera Camera
        {
            get; 
            set;
        }

        /// <summary>
        /// A value indicating, if the Set Stream Profiles action rules for switching to 
        /// low and switching to high are both disabled or enabled.
        /// </summary>
        /// <remarks>
        /// This is only used when a device with the Motion Detection capability is updated.
        /// We pass in this value when we know that one of the action rules has been disabled
        /// or enabled, and we then update the device accordingly. 
        /// </remarks>
        public bool IsSwitchingLowActionRuleOnOrOff
        {
            get;
            set;
        }

        /// <summary>
        /// A value indicating, if the profiles will be used for multistream or not.
        /// </summary>
        public bool IsMultistreamingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Carries no documentation of its own; it is kept beside Camera rather than replacing it,
        /// so both may need setting.
        /// </summary>
        public VapixCamera VapixCamera
        {
            get;
            set;
        }
    }
}
