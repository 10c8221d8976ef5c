namespace Services.Components.MotionDetection.Vmd
{
    using Core.Components.Settings;

    /// <summary>
    ///     The name of the client's motion detection window (the include window).
    /// </summary>
    public interface IMotionWindowNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the client's exclude window.
    /// </summary>
    public interface IExcludeMotionWindowNameSetting : IReadSetting<string>
    {
    }

    internal class MotionWindowNameSetting : ApplicationReadOnlySetting<string>, IMotionWindowNameSetting
    {
        public MotionWindowNameSetting()
            : base("ACC_MotionWindow")
        {
        }
    }

    internal class ExcludeMotionWindowNameSetting : ApplicationReadOnlySetting<string>, IExcludeMotionWindowNameSetting
    {
        public ExcludeMotionWindowNameSetting()
            : base("ACC_ExcludeWindow")
        {
        }
    }
}
