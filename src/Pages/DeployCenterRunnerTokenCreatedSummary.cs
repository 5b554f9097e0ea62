namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// Summary of a newly created pairing token, stored after creation so the UI can show
/// the raw token exactly once.
/// </summary>
public sealed record DeployCenterRunnerTokenCreatedSummary(
    Guid TokenId,
    string Name,
    string TokenTail,
    DateTimeOffset? ExpiresAt);
