/*
 * Shared constants for installing the storage status rule: two prebuilt LED actions, one for each
 * action template version, and the storage identifiers that name the SD card or the network share.
 */
using Telvonex.Vapix.ActionRules.Actions;
using Telvonex.Vapix.ActionRules.Actions.V1;

namespace Services.Components.InstallCameras.Private
{
    internal static class StatusActionRuleApi
    {
        #region Led Actions
        /// <summary>
        /// Both LED actions are static instances reused for every camera, and each pairs red with
        /// the color enum's default value.
        /// </summary>
        internal static readonly Action LedActionV1 = new LedControl("Activate LED", "statusled", new[] { LedColor.Red, default(LedColor) }, LedDuration.Forever, 250);
        internal static readonly Action LedActionV2 = new Telvonex.Vapix.ActionRules.Actions.V2.LedControlUnlimited("Activate LED", "statusled", new[] { Telvonex.Vapix.ActionRules.Actions.V2.LedColor.Red, default(Telvonex.Vapix.ActionRules.Actions.V2.LedColor) }, 250);
        #endregion

        internal static readonly string SdDiskId = "SD_DISK";

        internal static readonly string NetworkShareId = "NetworkShare";
    }
}
