/*
 * Reads the stream profile name from a rule's record action, for both the V1 and V2 record
 * actions. Any other action, or options without the profile option, gives an empty string.
 */
namespace Services.Components.RecordConfiguration.Private
{
    using System.Linq;

    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;

    /// <summary>
    /// Takes the profile from the "streamprofile=" option of a record action's stream options.
    /// </summary>
    internal class RecordActionRuleParser : IRecordActionRuleParser
    {
        private const string StreamProfileOption = "streamprofile=";

        public string ParseActionRuleStreamProfileName(ActionRule actionRule)
        {
            var v1 = actionRule.Action as RecordToLocalStorage;
            var v2 = actionRule.Action as RecordToLocalStorageUnlimited;
            var options = v1 != null ? v1.StreamOptions : v2 != null ? v2.StreamOptions : null;
            // Options are split on '&' and the first part starting with "streamprofile=" wins (the
            // match is case-sensitive). For example, "fps=15&streamprofile=abc" gives "abc". Null
            // options become empty and match nothing.
            var option = (options ?? string.Empty).Split('&').FirstOrDefault(o => o.StartsWith(StreamProfileOption));
            return option == null ? string.Empty : option.Substring(StreamProfileOption.Length);
        }
    }
}
