namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>A role a new registration token can take: its label and value ("execution" or "provisioner").</summary>
public sealed record DeployCenterProvisioningRoleOption(string Text, string Value);

/// <summary>Whether a new execution token expires: its label and value.</summary>
public sealed record DeployCenterRunnerTokenExpiryOption(string Text, string Value)
{
    /// <summary>The token never expires.</summary>
    public const string Never = "never";

    /// <summary>The token expires at the entered time.</summary>
    public const string ExpiresAt = "expires-at";
}
