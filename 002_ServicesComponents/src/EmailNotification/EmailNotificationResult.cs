/*
 * Immutable outcome of an email notification for one camera: the camera's name and whether it
 * succeeded.
 */
using System;

namespace Services.Components.EmailNotification
{
    public class EmailNotificationResult
    {
        public EmailNotificationResult(String cameraName, Boolean successful)
        {
            CameraName = cameraName;
            Successful = successful;
        }

        public string CameraName { get; private set; }
        public Boolean Successful { get; private set; }
    }
}
