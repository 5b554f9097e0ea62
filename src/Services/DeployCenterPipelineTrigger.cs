namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// A pipeline trigger as the engine lists it: a webhook (whose token never comes back, only
/// whether an HMAC secret is set) or a cron schedule with its next due time.
/// </summary>
public sealed record DeployCenterPipelineTrigger(
    Guid Id,
    string Kind,
    bool IsEnabled,
    bool HasSecret,
    string? CronExpression,
    DateTimeOffset? NextDueAt,
    DateTimeOffset? LastFiredAt,
    string? LastError,
    string? Description,
    DateTimeOffset UpdatedAt);

/// <summary>
/// A created trigger with its token and hook URL, returned this once; a schedule has an empty
/// token and no hook URL.
/// </summary>
public sealed record DeployCenterTriggerCreation(DeployCenterPipelineTrigger Trigger, string Token, string? HookUrl);

/// <summary>A webhook trigger's new token and hook URL, returned this once; the old URL stops working.</summary>
public sealed record DeployCenterTriggerTokenRotation(string Token, string? HookUrl);

/// <summary>When a webhook trigger was registered with its source-control provider.</summary>
public sealed record DeployCenterProviderWebhookSync(DateTimeOffset SynchronizedAt);
