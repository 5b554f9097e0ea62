namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>Rules of provisioner registration tokens.</summary>
public static class DeployCenterProvisioningPageModel
{
    /// <summary>How many contracts and environments together a provisioner token may name.</summary>
    public const int MaxAllowedLabels = 8;
}
