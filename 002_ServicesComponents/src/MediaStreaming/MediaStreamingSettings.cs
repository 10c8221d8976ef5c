/*
 * Sets a new MediaStreamingConfiguration as the default value of the read-only media streaming
 * setting.
 */
namespace Services.Components.MediaStreaming
{
    using Core.Components.Settings;

    /// <summary>
    /// The timeouts and buffer sizes of media streaming.
    /// </summary>
    public interface IMediaStreamingConfigurationSetting : IReadSetting<MediaStreamingConfiguration>
    {
    }

    internal class MediaStreamingConfigurationSetting : ApplicationReadOnlySetting<MediaStreamingConfiguration>, IMediaStreamingConfigurationSetting
    {
        public MediaStreamingConfigurationSetting()
            : base(new MediaStreamingConfiguration())
        {
        }
    }
}
