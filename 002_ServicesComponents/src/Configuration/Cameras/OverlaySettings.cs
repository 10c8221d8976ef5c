/*
 * Holds a camera's overlay options, fixed at construction because every setter is private.
 */
namespace Services.Components.Configuration.Cameras
{
    public class OverlaySettings
    {
        public OverlaySettings(string overlayText, bool showDateTime, string dateFormat, string timeFormat, bool backgroundColorSupported)
        {
            OverlayText = overlayText;
            ShowDateTime = showDateTime;
            DateFormat = dateFormat;
            TimeFormat = timeFormat;
            BackgroundColorSupported = backgroundColorSupported;
        }

        public bool ShowOverlayText
        {
            // Derived from OverlayText: null, empty or whitespace-only text such as "  " turns the
            // overlay text off.
            get { return !string.IsNullOrWhiteSpace(OverlayText); }
        }

        public string OverlayText { get; private set; }

        public bool ShowDateTime { get; private set; }

        public string DateFormat { get; private set; }

        public string TimeFormat { get; private set; }

        public bool BackgroundColorSupported { get; private set; }
    }
}
