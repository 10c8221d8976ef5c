namespace Services.Components.Playback
{
    using Core.Components.Settings;

    /// <summary>
    ///     Whether the camera thumbnails show live video.
    /// </summary>
    public interface IShowVideoInThumbnailsSetting : IReadWriteSetting<bool>
    {
    }

    internal class ShowVideoInThumbnailsSetting : UserSetting<bool>, IShowVideoInThumbnailsSetting
    {
        public ShowVideoInThumbnailsSetting()
            : base(true)
        {
        }
    }
}
