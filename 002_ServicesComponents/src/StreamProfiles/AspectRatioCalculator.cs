/*
 * Maps width and height, or text giving them, to one of five named aspect ratios. Calculate
 * cross-multiplies and compares the products exactly, so only ratios that come out exact in
 * floating point match, and anything else yields Unknown. Both parse methods split their text and
 * hand the numbers to Calculate.
 */
using System;

namespace Services.Components.StreamProfiles
{
    public static class AspectRatioCalculator
    {
        public static AspectRatio Calculate(double width, double height)
        {
            // Without this check, 0 by 0 would pass the first test, since 0*16 equals 0*9.
            if (width.Equals(0) || height.Equals(0))
            {
                return AspectRatio.Unknown;
            }

            // Example: 1920 by 1080 gives 1080*16 = 17280 and 1920*9 = 17280, so 16:9. By
            // contrast, 1366 by 768 matches no test and falls through to Unknown.
            if ((height * 16).Equals(width * 9))
            {
                return AspectRatio.SixteenByNine;
            }

            if ((height * 16).Equals(width * 10))
            {
                return AspectRatio.SixteenByTen;
            }

            if ((height * 4).Equals(width * 3))
            {
                return AspectRatio.FourByThree;
            }

            if ((height * 5).Equals(width * 4))
            {
                return AspectRatio.FiveByFour;
            }

            if ((height * 8).Equals(width * 3))
            {
                return AspectRatio.EightByThree;
            }

            return AspectRatio.Unknown;
        }

        public static AspectRatio ParseAspectRatio(string aspectRatio)
        {
            if (String.IsNullOrWhiteSpace(aspectRatio))
            {
                return AspectRatio.Unknown;
            }

            string[] parts = aspectRatio.Split(':');
            double width, height;
            // Exactly two parts are needed, so "16:9:1" or "16" yields Unknown.
            if (parts.Length == 2 && double.TryParse(parts[0], out width) && double.TryParse(parts[1], out height))
            {
                return Calculate(width, height);
            }

            return AspectRatio.Unknown;
        }

        public static AspectRatio ParseResolutionToAspectRatio(string resolution)
        {
            if (String.IsNullOrWhiteSpace(resolution))
            {
                return AspectRatio.Unknown;
            }

            string[] parts = resolution.Split('x');
            double width, height;
            // Any further parts are ignored, so "1280x720x30" still reads as 1280 by 720; the
            // split is on lowercase x only.
            if (parts.Length > 1 && double.TryParse(parts[0], out width) && double.TryParse(parts[1], out height))
            {
                return Calculate(width, height);
            }

            return AspectRatio.Unknown;
        }
    }
}
