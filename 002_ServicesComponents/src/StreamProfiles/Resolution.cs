namespace Services.Components.StreamProfiles
{
    using System.Globalization;

    /// <summary>
    /// A video size in pixels with its aspect ratio. Sizes up to 640x480 are low, larger ones are
    /// high, and from 1280x720 on a camera can record a second, low stream beside the high one.
    /// </summary>
    public class Resolution
    {
        private const int LowPixelCountLimit = 640 * 480;
        private const int MultistreamPixelCountLimit = 1280 * 720;

        /// <summary>
        /// The resolution of a size that is not known; compare with it by reference.
        /// </summary>
        public static readonly Resolution UnknownResolution = new Resolution(0, 0);

        public Resolution(int width, int height)
            : this(width, height, AspectRatioCalculator.Calculate(width, height))
        {
        }

        public Resolution(int width, int height, AspectRatio aspectRatio)
        {
            this.Width = width;
            this.Height = height;
            this.AspectRatio = aspectRatio;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int PixelCount
        {
            get { return this.Width * this.Height; }
        }

        public AspectRatio AspectRatio { get; private set; }

        public bool IsLow
        {
            get { return this.PixelCount > 0 && this.PixelCount <= LowPixelCountLimit; }
        }

        public bool IsHigh
        {
            get { return this.PixelCount > LowPixelCountLimit; }
        }

        public bool IsHighEnoughForMultistream
        {
            get { return this.PixelCount >= MultistreamPixelCountLimit; }
        }

        /// <summary>
        /// The camera's form, e.g. "1280x720".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", this.Width, this.Height);
        }
    }

    /// <summary>
    /// A resolution the camera names (e.g. "4CIF") rather than writes as width by height.
    /// </summary>
    public class NamedResolution : Resolution
    {
        public NamedResolution(int width, int height, string name, AspectRatio aspectRatio = AspectRatio.Unknown)
            : base(width, height, aspectRatio == AspectRatio.Unknown ? AspectRatioCalculator.Calculate(width, height) : aspectRatio)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The name, which is what the camera accepts back.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
