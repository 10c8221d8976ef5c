/*
 * Compares a camera number with the configured limit, reading the setting's current value on every
 * call.
 */
using Core.Components.Settings;

namespace Services.Components.Configuration
{
    public class CameraLimitService : ICameraLimitService
    {
        private readonly ICameraLimitSetting cameraLimitSetting;

        public CameraLimitService(ICameraLimitSetting cameraLimitSetting)
        {
            this.cameraLimitSetting = cameraLimitSetting;
        }

        public int DefaultCameraLimit
        {
            get { return cameraLimitSetting.DefaultValue; }
        }

        /// <summary>
        /// Equality counts as reached but not exceeded. With a limit of 8, camera number 8 has
        /// reached the limit, and only 9 or more exceeds it.
        /// </summary>
        public bool CameraLimitReached(int cameraNumber)
        {
            return cameraNumber >= cameraLimitSetting.Value;
        }

        public bool CameraLimitExceeded(int cameraNumber)
        {
            return cameraNumber > cameraLimitSetting.Value;
        }
    }
}
