/*
 * Immutable record for a store job: account and optional app ids, type and status text, run
 * timestamps, attempt count and outcome text.
 */
using System;

namespace BrinoRex.DeployCenter.Admin.Services;

public sealed record DeployCenterStoreJob(
    Guid Id,
    string Type,
    string Status,
    Guid StoreAccountId,
    Guid? StoreAppId,
    DateTimeOffset NextRunAt,
    DateTimeOffset CreatedAt,
    int Attempt = 0,
    DateTimeOffset? StartedAt = null,
    DateTimeOffset? FinishedAt = null,
    string? ResultMessage = null,
    string? Error = null);
