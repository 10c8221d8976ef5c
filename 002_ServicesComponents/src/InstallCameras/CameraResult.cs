/*
 * Pairs an installed camera with whether its installation succeeded; both values are set once by
 * the constructor and cannot be changed afterwards.
 */
namespace Services.Components.InstallCameras
{
    public class CameraResult
    {
        public CameraResult(bool isSuccessful, InstallCamera camera)
        {
            this.IsSuccessful = isSuccessful;
            this.Camera = camera;
        }

        public bool IsSuccessful { get; private set; }

        public InstallCamera Camera { get; private set; }
    }
}
