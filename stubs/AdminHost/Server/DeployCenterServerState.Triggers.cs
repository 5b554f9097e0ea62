// Stand-in Deploy Center server state: pipeline triggers with their tokens and secrets, and the source-control providers webhooks register with.
namespace AdminHost.Server;

public sealed partial class DeployCenterServerState
{
    /// <summary>Pipeline triggers with their token and HMAC secret, which no endpoint returns.</summary>
    public List<StoredTrigger> Triggers { get; set; } = [];

    /// <summary>The source-control provider of an environment, which only a real provider account would give.</summary>
    public List<WebhookProvider> WebhookProviders { get; set; } = [];

    /// <summary>A trigger as the server keeps it; a schedule's next due time is computed when read.</summary>
    public sealed record StoredTrigger(
        Guid Id, Guid PipelineId, string Kind, bool IsEnabled, string? Token, string? Secret, string? CronExpression,
        DateTimeOffset? LastFiredAt, string? LastError, string? Description, DateTimeOffset CreatedAt, DateTimeOffset UpdatedAt);

    /// <summary>Where the webhooks of pipelines that deploy to an environment are registered.</summary>
    public sealed record WebhookProvider(Guid EnvironmentId, string Provider, string Repository);
}
