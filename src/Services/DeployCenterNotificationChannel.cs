namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>
/// A notification channel of a project: where deployment and monitor events are sent. It never
/// carries the channel's secret, which is write-only.
/// </summary>
public sealed record DeployCenterNotificationChannel(
    Guid Id,
    Guid? ProjectId,
    string Name,
    string Kind,
    string? ConfigJson,
    IReadOnlyList<string> Events,
    bool IsEnabled);

/// <summary>What the receiving end answered to a notification; StatusCode is null when it gave no HTTP status.</summary>
public sealed record DeployCenterDeliveryReceipt(DateTimeOffset SentAt, int? StatusCode, string? Detail);

/// <summary>The outcome of a test send: Error says why it failed; Receipt is there when something answered.</summary>
public sealed record DeployCenterChannelTestResult(bool Success, string? Error, DeployCenterDeliveryReceipt? Receipt);
