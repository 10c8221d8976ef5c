/*
 * Exposes a default camera limit and tests whether a camera count reaches or exceeds the limit.
 */
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Configuration
{
    public interface ICameraLimitService
    {
        int DefaultCameraLimit { get; }

        bool CameraLimitReached(int cameraNumber);

        bool CameraLimitExceeded(int cameraNumber);
    }
}
