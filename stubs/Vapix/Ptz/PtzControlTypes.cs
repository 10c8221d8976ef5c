// Stand-in for the camera API's PTZ control types (Telvonex.Vapix.Ptz): what the PTZ client's move
// calls take (see PtzClient.cs).
namespace Telvonex.Vapix.Ptz
{
    /// <summary>
    ///     A point of the image that the camera turns to center, and the size of that image.
    /// </summary>
    public class PtzCenterCoordinates
    {
        public PtzCenterCoordinates(int x, int y, int imageWidth, int imageHeight)
        {
            this.X = x;
            this.Y = y;
            this.ImageWidth = imageWidth;
            this.ImageHeight = imageHeight;
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int ImageWidth { get; private set; }

        public int ImageHeight { get; private set; }
    }

    /// <summary>
    ///     A relative move of the camera.
    /// </summary>
    public enum PtzDirection
    {
        Home,
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        Stop
    }
}
