namespace Services.Components.RecordConfiguration
{
    using Telvonex.Vapix.ActionRules;

    /// <summary>
    ///     Reads the client's recording rules.
    /// </summary>
    public interface IRecordActionRuleParser
    {
        /// <summary>Gets the stream profile a recording rule records, or an empty string.</summary>
        string ParseActionRuleStreamProfileName(ActionRule actionRule);
    }
}
