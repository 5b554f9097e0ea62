// Stand-in Deploy Center server: webhook and cron-schedule triggers of pipelines.
using System.Security.Cryptography;
using BrinoRex.DeployCenter.Admin.Services;
using Cronos;
using static AdminHost.Server.DeployCenterServerState;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private const int MinimumSecretLength = 16;

    static partial void MapTriggers(RouteGroupBuilder api)
    {
        api.MapGet("pipelines/{pipelineId:guid}/triggers", (DeployCenterServerState s, Guid pipelineId) =>
        {
            lock (s.Gate)
            {
                return s.Pipelines.Any(p => p.Id == pipelineId)
                    ? Results.Ok(s.Triggers.Where(t => t.PipelineId == pipelineId).Select(ToTrigger).ToList())
                    : Results.NotFound();
            }
        });

        api.MapPost("pipelines/{pipelineId:guid}/triggers", (DeployCenterServerState s, Guid pipelineId, TriggerCreate body) =>
        {
            lock (s.Gate)
            {
                if (!s.Pipelines.Any(p => p.Id == pipelineId))
                {
                    return Results.NotFound();
                }

                string? kind = new[] { "Webhook", "Schedule" }.FirstOrDefault(k => string.Equals(k, body.Kind, StringComparison.OrdinalIgnoreCase));
                if (kind is null)
                {
                    return Invalid("Kind", "Kind must be 'webhook' or 'schedule'.");
                }

                bool webhook = kind == "Webhook";
                string? cron = webhook ? null : body.CronExpression?.Trim();
                if ((webhook ? ValidateSecret(body.Secret) : ValidateCron(cron)) is { } problem)
                {
                    return problem;
                }

                var now = DateTimeOffset.UtcNow;
                var trigger = new StoredTrigger(Guid.NewGuid(), pipelineId, kind, true, webhook ? NewToken() : null, webhook ? body.Secret : null,
                    cron, null, null, string.IsNullOrWhiteSpace(body.Description) ? null : body.Description.Trim(), now, now);
                s.Triggers.Add(trigger);
                return Results.Created($"/api/deploycenter/triggers/{trigger.Id}",
                    new DeployCenterTriggerCreation(ToTrigger(trigger), trigger.Token ?? "", HookUrl(trigger)));
            }
        });

        api.MapPatch("triggers/{id:guid}", (DeployCenterServerState s, Guid id, TriggerUpdate body) =>
        {
            lock (s.Gate)
            {
                int index = s.Triggers.FindIndex(t => t.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                var trigger = s.Triggers[index];
                bool webhook = trigger.Kind == "Webhook";
                string? cron = webhook ? null : body.CronExpression?.Trim();
                if ((webhook ? ValidateSecret(body.Secret) : cron is null ? null : ValidateCron(cron)) is { } problem)
                {
                    return problem;
                }

                s.Triggers[index] = trigger with
                {
                    IsEnabled = body.Enabled ?? trigger.IsEnabled,
                    Description = body.Description is null ? trigger.Description : string.IsNullOrWhiteSpace(body.Description) ? null : body.Description.Trim(),
                    CronExpression = cron ?? trigger.CronExpression,
                    Secret = webhook && body.Secret is not null ? body.Secret : trigger.Secret,
                    UpdatedAt = DateTimeOffset.UtcNow,
                };
                return Results.Ok(ToTrigger(s.Triggers[index]));
            }
        });

        api.MapDelete("triggers/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Triggers.RemoveAll(t => t.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        api.MapPost("triggers/{id:guid}/rotate-token", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.Triggers.FindIndex(t => t.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (s.Triggers[index].Kind != "Webhook")
                {
                    return Invalid("Kind", "Only webhook triggers have a token.");
                }

                s.Triggers[index] = s.Triggers[index] with { Token = NewToken(), UpdatedAt = DateTimeOffset.UtcNow };
                return Results.Ok(new DeployCenterTriggerTokenRotation(s.Triggers[index].Token!, HookUrl(s.Triggers[index])));
            }
        });

        api.MapPost("triggers/{id:guid}/provider-webhook/sync", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.Triggers.FindIndex(t => t.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                var trigger = s.Triggers[index];
                if (trigger.Kind != "Webhook" || !trigger.IsEnabled)
                {
                    return Invalid("Kind", "Only an enabled webhook trigger can be synchronized.");
                }

                var environment = s.Environments.FirstOrDefault(e => e.Id == s.Pipelines.FirstOrDefault(p => p.Id == trigger.PipelineId)?.TargetEnvironmentId);
                var now = DateTimeOffset.UtcNow;
                if (!s.WebhookProviders.Any(w => w.EnvironmentId == environment?.Id))
                {
                    string error = $"No source-control provider is configured for the environment '{environment?.EnvironmentName}'.";
                    s.Triggers[index] = trigger with { LastError = error, UpdatedAt = now };
                    return Results.Problem(error, statusCode: StatusCodes.Status409Conflict);
                }

                s.Triggers[index] = trigger with { LastError = null, UpdatedAt = now };
                return Results.Ok(new DeployCenterProviderWebhookSync(now));
            }
        });
    }

    /// <summary>What the API shows of a trigger: whether it has a secret, and a schedule's next due time.</summary>
    private static DeployCenterPipelineTrigger ToTrigger(StoredTrigger t)
    {
        DateTimeOffset? nextDueAt = t.CronExpression is { } cron
            ? CronExpression.Parse(cron).GetNextOccurrence(DateTimeOffset.UtcNow, TimeZoneInfo.Utc)
            : null;
        return new(t.Id, t.Kind, t.IsEnabled, t.Secret is not null, t.CronExpression, nextDueAt, t.LastFiredAt, t.LastError, t.Description, t.UpdatedAt);
    }

    /// <summary>A schedule needs a five-field cron expression.</summary>
    private static IResult? ValidateCron(string? cron)
    {
        if (string.IsNullOrWhiteSpace(cron))
        {
            return Invalid("CronExpression", "Cron expression is required for schedule triggers.");
        }

        try
        {
            CronExpression.Parse(cron);
            return null;
        }
        catch (CronFormatException ex)
        {
            return Invalid("CronExpression", "Invalid cron expression: " + ex.Message);
        }
    }

    /// <summary>A webhook's HMAC secret, when one is given, must be long enough.</summary>
    private static IResult? ValidateSecret(string? secret)
        => secret is not null && secret.Length < MinimumSecretLength
            ? Invalid("Secret", $"The secret must be at least {MinimumSecretLength} characters long.")
            : null;

    private static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));

    /// <summary>The hook path of a webhook, relative to the engine's public address; none for a schedule.</summary>
    private static string? HookUrl(StoredTrigger t) => t.Token is null ? null : $"/api/deploycenter/hooks/{t.Token}";

    private sealed record TriggerCreate(string? Kind, string? Description, string? Secret, string? CronExpression);

    private sealed record TriggerUpdate(string? Description, bool? Enabled, string? CronExpression, string? Secret);
}
