/*
 * Defines two immutable records: one describes a store release with its state and timestamps, and
 * one carries optional credential values for store accounts.
 */
namespace BrinoRex.DeployCenter.Admin.Services;

public sealed record DeployCenterStoreRelease(
    Guid Id,
    Guid StoreAppId,
    string Version,
    string BuildNumber,
    string State,
    string Track,
    DateTimeOffset? PublishedAt,
    DateTimeOffset? SubmittedAt,
    string RawStatus
);

/// <summary>
/// Every member is nullable, so an instance can carry any subset of these credentials.
/// </summary>
public sealed record DeployCenterStoreCredentialsWrite(
    string? AppleIssuerId,
    string? AppleKeyId,
    string? ApplePrivateKeyPem,
    string? GoogleServiceAccountJson,
    string? MicrosoftTenantId,
    string? MicrosoftClientId,
    string? MicrosoftClientSecret
);
