namespace Services.Components.RecordConfiguration
{
    using Core.Components.Settings;

    /// <summary>
    ///     The name of the continuous recording rule (the prefix of each video source's rule).
    /// </summary>
    public interface IContinuousActionRuleNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the motion recording rule (the prefix of each video source's rule).
    /// </summary>
    public interface IMotionActionRuleNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the rule that records the low stream beside the high one.
    /// </summary>
    public interface ILowActionRuleNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the continuous recording action.
    /// </summary>
    public interface IContinuousActionNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the motion recording action.
    /// </summary>
    public interface IMotionActionNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the low stream recording action.
    /// </summary>
    public interface ILowActionNameSetting : IReadSetting<string>
    {
    }

    internal class ContinuousActionRuleNameSetting : ApplicationReadOnlySetting<string>, IContinuousActionRuleNameSetting
    {
        public ContinuousActionRuleNameSetting()
            : base("ACC_ContinuousRecording")
        {
        }
    }

    internal class MotionActionRuleNameSetting : ApplicationReadOnlySetting<string>, IMotionActionRuleNameSetting
    {
        public MotionActionRuleNameSetting()
            : base("ACC_MotionRecording")
        {
        }
    }

    internal class LowActionRuleNameSetting : ApplicationReadOnlySetting<string>, ILowActionRuleNameSetting
    {
        public LowActionRuleNameSetting()
            : base("ACC_LowStreamRecording")
        {
        }
    }

    internal class ContinuousActionNameSetting : ApplicationReadOnlySetting<string>, IContinuousActionNameSetting
    {
        public ContinuousActionNameSetting()
            : base("ACC_ContinuousAction")
        {
        }
    }

    internal class MotionActionNameSetting : ApplicationReadOnlySetting<string>, IMotionActionNameSetting
    {
        public MotionActionNameSetting()
            : base("ACC_MotionAction")
        {
        }
    }

    internal class LowActionNameSetting : ApplicationReadOnlySetting<string>, ILowActionNameSetting
    {
        public LowActionNameSetting()
            : base("ACC_LowStreamAction")
        {
        }
    }
}
