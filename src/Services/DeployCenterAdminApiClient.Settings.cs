using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrinoRex.DeployCenter.Admin.Services;

/// <summary>Settings: the API's health, notification channels and project configuration bundles.</summary>
public sealed partial class DeployCenterAdminApiClient
{
    /// <summary>Reads the API's health; a failure is an unreachable probe, never an exception.</summary>
    public async Task<DeployCenterHealthProbe> ReadHealthAsync()
    {
        var result = await SendAsync<HealthBody>(HttpMethod.Get, "health").ConfigureAwait(false);
        HealthBody? body = result.Value;
        return new DeployCenterHealthProbe(result.Success, result.StatusCode, body?.Status, result.Error, body?.InstanceId, body?.StartedAt,
            body?.Version, body?.PublicBaseUrl, body?.AdminBaseUrl);
    }

    /// <summary>Lists the notification channels of all projects; secrets never come back.</summary>
    public Task<DeployCenterApiResult<List<DeployCenterNotificationChannel>>> ListNotificationChannelsAsync()
        => SendAsync<List<DeployCenterNotificationChannel>>(HttpMethod.Get, "notification-channels");

    /// <summary>Creates a notification channel; the secret is written only.</summary>
    public Task<DeployCenterApiResult<DeployCenterNotificationChannel>> CreateNotificationChannelAsync(Guid projectId, string name, string kind, string configJson, string? secret, IReadOnlyList<string> events, bool isEnabled)
        => SendAsync<DeployCenterNotificationChannel>(HttpMethod.Post, "notification-channels", new { projectId, name, kind, configJson, secret, events, isEnabled });

    /// <summary>Replaces a channel's fields; a null secret keeps the stored one and the kind never changes.</summary>
    public Task<DeployCenterApiResult<DeployCenterNotificationChannel>> UpdateNotificationChannelAsync(Guid id, Guid projectId, string name, string kind, string? configJson, string? secret, IReadOnlyList<string> events, bool isEnabled)
        => SendAsync<DeployCenterNotificationChannel>(HttpMethod.Put, $"notification-channels/{id}", new { projectId, name, kind, configJson, secret, events, isEnabled });

    /// <summary>Sends a test notification through a channel; a send that failed is a successful call with Success false.</summary>
    public Task<DeployCenterApiResult<DeployCenterChannelTestResult>> TestNotificationChannelAsync(Guid id)
        => SendAsync<DeployCenterChannelTestResult>(HttpMethod.Post, $"notification-channels/{id}/test");

    /// <summary>Deletes a notification channel.</summary>
    public Task<DeployCenterApiResult> DeleteNotificationChannelAsync(Guid id)
        => SendAsync(HttpMethod.Delete, $"notification-channels/{id}");

    /// <summary>Exports a project's configuration bundle as its raw JSON text (secret names, never values).</summary>
    public async Task<DeployCenterApiResult<string>> ExportProjectBundleAsync(Guid projectId)
    {
        var result = await SendAsync<JsonElement>(HttpMethod.Get, $"projects/{projectId}/bundle").ConfigureAwait(false);
        return new DeployCenterApiResult<string>(result.Success, result.StatusCode, result.Success ? result.Value.GetRawText() : null, result.Error);
    }

    /// <summary>Imports a bundle, creating or updating by key; overrides set settings of the environments they name by key.</summary>
    public Task<DeployCenterApiResult<DeployCenterBundleImportSummary>> ImportProjectBundleAsync(string bundleJson, IReadOnlyDictionary<string, JsonObject>? settingsOverrides)
        => SendAsync<DeployCenterBundleImportSummary>(HttpMethod.Post, "bundles/import", new { bundle = bundleJson, settingsOverrides });

    private sealed record HealthBody(string? Status, string? InstanceId, DateTimeOffset? StartedAt, string? Version, string? PublicBaseUrl, string? AdminBaseUrl);
}
