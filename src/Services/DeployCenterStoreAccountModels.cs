/*
 * Immutable records describe a store account and which of its platform credentials are configured,
 * and the details record pairs one account with that status.
 */
namespace BrinoRex.DeployCenter.Admin.Services;

public sealed record DeployCenterStoreAccount(
    Guid Id,
    string Platform,
    string Name,
    IReadOnlyList<Guid> AllowedProjectIds,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt,
    DateTimeOffset? LastSyncAt,
    string? LastSyncError);

/// <summary>
/// Only one boolean flag per credential field is carried here, not the credential values
/// themselves.
/// </summary>
public sealed record DeployCenterStoreCredentialsStatus(
    bool AppleIssuerIdConfigured,
    bool AppleKeyIdConfigured,
    bool ApplePrivateKeyConfigured,
    bool GoogleServiceAccountJsonConfigured,
    bool MicrosoftTenantIdConfigured,
    bool MicrosoftClientIdConfigured,
    bool MicrosoftClientSecretConfigured);

public sealed record DeployCenterStoreAccountDetails(
    DeployCenterStoreAccount Account,
    DeployCenterStoreCredentialsStatus Credentials);
