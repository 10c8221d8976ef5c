namespace Services.Components.Configuration
{
    using Core.Components.Settings;

    /// <summary>
    ///     How many cameras the client handles.
    /// </summary>
    public interface ICameraLimitSetting : IReadSetting<int>
    {
    }

    internal class CameraLimitSetting : ApplicationReadOnlySetting<int>, ICameraLimitSetting
    {
        public CameraLimitSetting()
            : base(16)
        {
        }
    }
}
