/*
 * Declares an observer notified with an updated camera configuration, and the eight statuses a
 * configuration can have, from unknown to needs-update.
 */
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Configuration.Cameras
{
    public interface ICameraConfigurationObserver
    {
        void CameraConfigurationUpdated(CameraConfiguration cameraConfiguration);
    }

    public enum ConfigurationStatus
    {
        Unknown,
        Ok,
        NoContact,
        InvalidCredentials,
        Loading,
        Error,
        ConfigurationError,
        ConfigurationNeedsUpdate
    }
}
