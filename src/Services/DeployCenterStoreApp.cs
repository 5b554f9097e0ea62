/*
 * Immutable positional record for one store app, with its account, optional project, and last sync
 * result and error.
 */
using System.Net.Http.Json;

namespace BrinoRex.DeployCenter.Admin.Services;

public sealed record DeployCenterStoreApp(
    Guid Id,
    Guid StoreAccountId,
    Guid? ProjectId,
    string ExternalAppId,
    string DisplayName,
    bool IsActive,
    DateTimeOffset? LastSyncAt,
    string? LastSyncError);
