/*
 * Lets the Deployments page describe a trigger by passing its kind and initiator to
 * DeployCenterTriggerPresentation.Describe.
 */
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Deploy Center — Deployments page.</summary>
public partial class DeployCenterDeploymentsPage
{
    /// <summary>
    /// Either argument may be null; both go to the shared helper unchanged.
    /// </summary>
    private static string DescribeTrigger(string? triggerKind, string? triggeredBy)
        => DeployCenterTriggerPresentation.Describe(triggerKind, triggeredBy);
}
