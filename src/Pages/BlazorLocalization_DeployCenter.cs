/*
 * Exposes a fixed set of dialog texts as static read-only properties, each looked up by key
 * through one shared localizer. The getters are expression-bodied, so every property read calls
 * the localizer's indexer again, and the text follows whatever the localizer returns at that
 * moment.
 */
using BrinoRex.Core.Localization;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>The texts of the older confirmation dialogs, read from the module's locale files.</summary>
internal static class BlazorLocalization_DeployCenter
{
    /// <summary>
    /// Created once during the class's static initialization and shared by every property below.
    /// </summary>
    private static readonly BrinoRexLocalizer L = new();

    /// <summary>
    /// Each property maps to a single key, and some keys are reused across the dialogs.
    /// </summary>
    public static string Cancel => L["DeployCenterAdmin.Common.Cancel"];
    public static string CancelDisableRunnerTitle => L["DeployCenterAdmin.Runners.Detail.DisableConfirm"];
    public static string ConfirmDisable => L["DeployCenterAdmin.Runners.Detail.Disable"];
    public static string CancelRevokeAccessTitle => L["DeployCenterAdmin.Runners.Detail.RevokeAccessConfirm"];
    public static string ConfirmRevokeAccess => L["DeployCenterAdmin.Runners.Detail.RevokeAccess"];
    public static string CancelDeleteRunnerTitle => L["DeployCenterAdmin.Runners.Detail.DeleteConfirm"];
    public static string ConfirmDeleteRunner => L["DeployCenterAdmin.Common.Delete"];
    public static string CancelRevokeTokenTitle => L["DeployCenterAdmin.Runners.Tokens.RevokeConfirm"];
    public static string ConfirmRevokeToken => L["DeployCenterAdmin.Runners.Tokens.Revoke"];
    public static string CancelRunnerProvisioningTitle => L["DeployCenterAdmin.Runners.Provisioning.Confirm.Body"];
    public static string ConfirmProvisionRunner => L["DeployCenterAdmin.Runners.Provisioning.Run"];
}
