// Stand-in Deploy Center server: its health, notification channels (a webhook test really posts to the
// configured address; other kinds cannot be delivered from here), and project configuration bundles
// (export with secret names only; import creates or updates by key; a trigger's token and secret are
// never carried, so an imported webhook trigger gets a new token).
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using BrinoRex.DeployCenter.Admin.Services;
using static AdminHost.Server.DeployCenterServerState;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private static readonly string[] ChannelKinds = ["Email", "Webhook", "BrinoRexInbox"];
    private static readonly HttpClient Webhooks = new() { Timeout = TimeSpan.FromSeconds(10) };

    static partial void MapSettings(RouteGroupBuilder api)
    {
        api.MapGet("health", (DeployCenterServerState s, IConfiguration configuration, HttpRequest request) => Results.Ok(new
        {
            status = "Healthy",
            instanceId = s.InstanceId,
            startedAt = s.StartedAt,
            version = typeof(DeployCenterApi).Assembly.GetName().Version?.ToString(),
            publicBaseUrl = configuration["DeployCenter:PublicBaseUrl"] ?? $"{request.Scheme}://{request.Host}{request.PathBase}/",
            adminBaseUrl = configuration["DeployCenter:AdminBaseUrl"],
        }));

        api.MapGet("notification-channels", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.NotificationChannels.ToList());
            }
        });

        api.MapPost("notification-channels", (DeployCenterServerState s, ChannelWrite body) =>
        {
            lock (s.Gate)
            {
                if (ValidateChannel(s, body, body.Kind) is { } problem)
                {
                    return problem;
                }

                var channel = new DeployCenterNotificationChannel(Guid.NewGuid(), body.ProjectId, body.Name!.Trim(), body.Kind!, body.ConfigJson, body.Events!, body.IsEnabled);
                s.NotificationChannels.Add(channel);
                if (!string.IsNullOrEmpty(body.Secret))
                {
                    s.NotificationChannelSecrets.Add(new StoredChannelSecret(channel.Id, body.Secret));
                }

                return Results.Created($"/api/deploycenter/notification-channels/{channel.Id}", channel);
            }
        });

        api.MapPut("notification-channels/{id:guid}", (DeployCenterServerState s, Guid id, ChannelWrite body) =>
        {
            lock (s.Gate)
            {
                int index = s.NotificationChannels.FindIndex(c => c.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                // The kind of a channel never changes: the stored one is validated and kept.
                if (ValidateChannel(s, body, s.NotificationChannels[index].Kind) is { } problem)
                {
                    return problem;
                }

                s.NotificationChannels[index] = s.NotificationChannels[index] with
                {
                    ProjectId = body.ProjectId, Name = body.Name!.Trim(), ConfigJson = body.ConfigJson, Events = body.Events!, IsEnabled = body.IsEnabled,
                };
                if (body.Secret is not null)
                {
                    s.NotificationChannelSecrets.RemoveAll(x => x.ChannelId == id);
                    s.NotificationChannelSecrets.Add(new StoredChannelSecret(id, body.Secret));
                }

                return Results.Ok(s.NotificationChannels[index]);
            }
        });

        api.MapPost("notification-channels/{id:guid}/test", async (DeployCenterServerState s, Guid id) =>
        {
            DeployCenterNotificationChannel? channel;
            string? secret;
            lock (s.Gate)
            {
                channel = s.NotificationChannels.FirstOrDefault(c => c.Id == id);
                secret = s.NotificationChannelSecrets.FirstOrDefault(x => x.ChannelId == id)?.Value;
            }

            return channel is null ? Results.NotFound() : Results.Ok(await SendTestNotificationAsync(channel, secret));
        });

        api.MapDelete("notification-channels/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                s.NotificationChannelSecrets.RemoveAll(x => x.ChannelId == id);
                return s.NotificationChannels.RemoveAll(c => c.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        api.MapGet("projects/{id:guid}/bundle", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Projects.FirstOrDefault(p => p.Id == id) is { } project ? Results.Ok(ExportBundle(s, project)) : Results.NotFound();
            }
        });

        api.MapPost("bundles/import", (DeployCenterServerState s, BundleImport body) =>
        {
            lock (s.Gate)
            {
                if (Required(("Bundle", body.Bundle)) is { } required)
                {
                    return required;
                }

                Bundle? bundle;
                try
                {
                    bundle = JsonSerializer.Deserialize<Bundle>(body.Bundle!, DeployCenterServerState.Json);
                }
                catch (JsonException ex)
                {
                    return Invalid("Bundle", "The bundle is not valid JSON: " + ex.Message);
                }

                var overrides = new Dictionary<string, JsonObject>(body.SettingsOverrides ?? new Dictionary<string, JsonObject>(), StringComparer.OrdinalIgnoreCase);
                return BundleProblem(s, bundle, overrides) is { } problem
                    ? Invalid("Bundle", problem)
                    : Results.Ok(ImportBundle(s, bundle!, overrides));
            }
        });
    }

    /// <summary>Project, name, a known kind, a JSON object configuration (a webhook's with an http(s) url) and an event are needed.</summary>
    private static IResult? ValidateChannel(DeployCenterServerState s, ChannelWrite body, string? kind)
    {
        if (!s.Projects.Any(p => p.Id == body.ProjectId))
        {
            return Invalid("ProjectId", "The project does not exist.");
        }

        if (Required(("Name", body.Name)) is { } problem)
        {
            return problem;
        }

        if (!ChannelKinds.Contains(kind))
        {
            return Invalid("Kind", $"Kind must be one of: {string.Join(", ", ChannelKinds)}.");
        }

        JsonObject? config;
        try
        {
            config = JsonNode.Parse(body.ConfigJson ?? "") as JsonObject;
        }
        catch (JsonException)
        {
            config = null;
        }

        if (config is null)
        {
            return Invalid("ConfigJson", "Configuration must be a JSON object.");
        }

        if (kind == "Webhook" && !(Uri.TryCreate(config["url"]?.ToString(), UriKind.Absolute, out Uri? url) && url.Scheme is "http" or "https"))
        {
            return Invalid("ConfigJson", "A webhook channel needs an absolute http(s) \"url\" in its configuration.");
        }

        return body.Events is { Count: > 0 } ? null : Invalid("Events", "Select at least one event.");
    }

    /// <summary>
    /// A webhook channel gets a real POST (its configured headers, the secret as bearer token) and the
    /// answer is the receipt; other kinds cannot be delivered from this server, which is a failed test.
    /// </summary>
    private static async Task<DeployCenterChannelTestResult> SendTestNotificationAsync(DeployCenterNotificationChannel channel, string? secret)
    {
        if (channel.Kind != "Webhook")
        {
            return new DeployCenterChannelTestResult(false, $"This server cannot deliver {channel.Kind} notifications; nothing was sent.", null);
        }

        var config = (JsonObject)JsonNode.Parse(channel.ConfigJson!)!;
        string url = config["url"]!.ToString();
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(new { @event = "Test", channel = channel.Name, sentAt = DateTimeOffset.UtcNow }),
        };
        foreach (var (name, value) in config["headers"] as JsonObject ?? new JsonObject())
        {
            request.Headers.TryAddWithoutValidation(name, value?.ToString());
        }

        if (secret is not null)
        {
            request.Headers.Authorization = new("Bearer", secret);
        }

        try
        {
            using HttpResponseMessage response = await Webhooks.SendAsync(request);
            var receipt = new DeployCenterDeliveryReceipt(DateTimeOffset.UtcNow, (int)response.StatusCode, $"POST {url} answered {(int)response.StatusCode} {response.ReasonPhrase}.");
            return new DeployCenterChannelTestResult(response.IsSuccessStatusCode, response.IsSuccessStatusCode ? null : receipt.Detail, receipt);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return new DeployCenterChannelTestResult(false, $"POST {url} failed: {ex.Message}", null);
        }
    }

    /// <summary>The project with its environments (settings and secret names), pipelines by environment key, store accounts and monitors.</summary>
    private static Bundle ExportBundle(DeployCenterServerState s, DeployCenterProject project)
    {
        var environments = s.Environments.Where(e => e.ProjectId == project.Id).ToList();
        var pipelines = s.Pipelines.Where(p => p.ProjectId == project.Id).ToList();
        string? PipelineKey(string id) => pipelines.FirstOrDefault(p => p.Id.ToString() == id)?.Key;
        return new Bundle(
            new BundleProject(project.Key, project.Name, project.ProjectType, project.Description),
            environments.Select(e => new BundleEnvironment(e.EnvironmentKey, e.EnvironmentName, e.SettingsJson is null ? null : JsonNode.Parse(e.SettingsJson),
                s.Secrets.Where(x => x.EnvironmentId == e.Id).Select(x => x.Name).OrderBy(n => n).ToList())).ToList(),
            pipelines.Select(p => new BundlePipeline(p.Key, p.Name, environments.FirstOrDefault(e => e.Id == p.TargetEnvironmentId)?.EnvironmentKey, p.IsEnabled)).ToList(),
            s.Triggers.Where(t => pipelines.Any(p => p.Id == t.PipelineId))
                .Select(t => new BundleTrigger(pipelines.First(p => p.Id == t.PipelineId).Key, t.Kind, t.CronExpression, t.Description, t.IsEnabled)).ToList(),
            s.StoreAccounts.Where(a => a.AllowedProjectIds.Contains(project.Id)).Select(a => new BundleStore(a.Platform, a.Name)).ToList(),
            s.Monitors.Select(m => (m, Probes: MapProbePipelines(m.ProbesJson, "pipelineId", "pipelineKey", PipelineKey, out int mapped), mapped))
                .Where(x => x.mapped > 0).Select(x => new BundleMonitor(x.m.Name, x.m.IsEnabled, x.Probes)).ToList());
    }

    /// <summary>Why a bundle cannot be imported, or null: every item needs its key and name, and the references must resolve.</summary>
    private static string? BundleProblem(DeployCenterServerState s, Bundle? bundle, Dictionary<string, JsonObject> overrides)
    {
        if (bundle?.Project is not { Key: { Length: > 0 } key, Name: { Length: > 0 } })
        {
            return "The bundle names no project key and name.";
        }

        Guid? projectId = s.Projects.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase))?.Id;
        var environmentKeys = (bundle.Environments ?? []).Select(e => e.Key)
            .Concat(s.Environments.Where(e => e.ProjectId == projectId).Select(e => e.EnvironmentKey)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var pipelineKeys = (bundle.Pipelines ?? []).Select(p => p.Key)
            .Concat(s.Pipelines.Where(p => p.ProjectId == projectId).Select(p => p.Key)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return (bundle.Environments ?? []).Any(e => string.IsNullOrWhiteSpace(e.Key) || string.IsNullOrWhiteSpace(e.Name)) ? "Every environment needs a key and a name."
            : (bundle.Pipelines ?? []).FirstOrDefault(p => string.IsNullOrWhiteSpace(p.Key) || string.IsNullOrWhiteSpace(p.Name) || !environmentKeys.Contains(p.EnvironmentKey ?? "")) is { } pipeline
                ? $"The pipeline '{pipeline.Key}' needs a key, a name and the key of an environment of the project."
            : (bundle.Triggers ?? []).FirstOrDefault(t => !pipelineKeys.Contains(t.PipelineKey ?? "") || t.Kind is not ("Webhook" or "Schedule")
                || (t.Kind == "Schedule" && ValidateCron(t.CronExpression) is not null)) is { } trigger
                ? $"The {trigger.Kind} trigger on '{trigger.PipelineKey}' needs the key of a pipeline of the project, a known kind and, for a schedule, a valid cron expression."
            : (bundle.Stores ?? []).Any(a => !StorePlatforms.Contains(a.Platform) || string.IsNullOrWhiteSpace(a.Name)) ? "Every store account needs a known platform and a name."
            : (bundle.Monitors ?? []).Any(m => string.IsNullOrWhiteSpace(m.Name) || string.IsNullOrWhiteSpace(m.ProbesJson)) ? "Every monitor needs a name and probes."
            : overrides.Keys.FirstOrDefault(k => !(bundle.Environments ?? []).Any(e => string.Equals(e.Key, k, StringComparison.OrdinalIgnoreCase))) is { } unknown
                ? $"The target settings name the environment '{unknown}', which the bundle does not hold."
            : null;
    }

    /// <summary>Creates or updates the project and its items by key (store accounts by platform and name, monitors by name).</summary>
    private static DeployCenterBundleImportSummary ImportBundle(DeployCenterServerState s, Bundle bundle, Dictionary<string, JsonObject> overrides)
    {
        var now = DateTimeOffset.UtcNow;
        BundleProject p = bundle.Project!;
        int index = s.Projects.FindIndex(x => string.Equals(x.Key, p.Key, StringComparison.OrdinalIgnoreCase));
        var project = index < 0
            ? new DeployCenterProject(Guid.NewGuid(), p.Name!, p.Key!, p.Description, p.ProjectType ?? "Web", true)
            : s.Projects[index] with { Name = p.Name!, ProjectType = p.ProjectType ?? s.Projects[index].ProjectType, Description = p.Description };
        Upsert(s.Projects, index, project);

        var missing = new List<string>();
        foreach (BundleEnvironment e in bundle.Environments ?? [])
        {
            JsonNode? settings = e.Settings?.DeepClone();
            if (overrides.TryGetValue(e.Key!, out JsonObject? target))
            {
                var merged = settings as JsonObject ?? new JsonObject();
                foreach (var (name, value) in target)
                {
                    merged[name] = value?.DeepClone();
                }

                settings = merged;
            }

            index = s.Environments.FindIndex(x => x.ProjectId == project.Id && string.Equals(x.EnvironmentKey, e.Key, StringComparison.OrdinalIgnoreCase));
            var environment = new DeployCenterEnvironment(index < 0 ? Guid.NewGuid() : s.Environments[index].Id, project.Id, e.Name!, index < 0 ? e.Key! : s.Environments[index].EnvironmentKey, settings?.ToJsonString());
            Upsert(s.Environments, index, environment);
            missing.AddRange((e.Secrets ?? []).Where(name => !s.Secrets.Any(x => x.EnvironmentId == environment.Id && x.Name == name)).Select(name => $"{environment.EnvironmentKey}/{name}"));
        }

        var environments = s.Environments.Where(e => e.ProjectId == project.Id).ToList();
        foreach (BundlePipeline b in bundle.Pipelines ?? [])
        {
            Guid target = environments.First(e => string.Equals(e.EnvironmentKey, b.EnvironmentKey, StringComparison.OrdinalIgnoreCase)).Id;
            index = s.Pipelines.FindIndex(x => x.ProjectId == project.Id && string.Equals(x.Key, b.Key, StringComparison.OrdinalIgnoreCase));
            Upsert(s.Pipelines, index, new DeployCenterPipeline(index < 0 ? Guid.NewGuid() : s.Pipelines[index].Id, project.Id, b.Name!, index < 0 ? b.Key! : s.Pipelines[index].Key, target, b.IsEnabled));
        }

        foreach (BundleTrigger b in bundle.Triggers ?? [])
        {
            Guid pipelineId = s.Pipelines.First(x => x.ProjectId == project.Id && string.Equals(x.Key, b.PipelineKey, StringComparison.OrdinalIgnoreCase)).Id;
            index = s.Triggers.FindIndex(t => t.PipelineId == pipelineId && t.Kind == b.Kind && t.CronExpression == b.CronExpression);
            Upsert(s.Triggers, index, index < 0
                ? new StoredTrigger(Guid.NewGuid(), pipelineId, b.Kind!, b.IsEnabled, b.Kind == "Webhook" ? NewToken() : null, null, b.CronExpression, null, null, b.Description, now, now)
                : s.Triggers[index] with { IsEnabled = b.IsEnabled, Description = b.Description, UpdatedAt = now });
        }

        foreach (BundleStore b in bundle.Stores ?? [])
        {
            index = s.StoreAccounts.FindIndex(a => a.Platform == b.Platform && a.Name == b.Name);
            var account = index < 0 ? new DeployCenterStoreAccount(Guid.NewGuid(), b.Platform!, b.Name!, [project.Id], now, now, null, null) : s.StoreAccounts[index];
            if (account.AllowedProjectIds.Count > 0 && !account.AllowedProjectIds.Contains(project.Id))
            {
                account = account with { AllowedProjectIds = [.. account.AllowedProjectIds, project.Id], UpdatedAt = now };
            }

            Upsert(s.StoreAccounts, index, account);
        }

        var pipelines = s.Pipelines.Where(x => x.ProjectId == project.Id).ToList();
        foreach (BundleMonitor b in bundle.Monitors ?? [])
        {
            string probes = MapProbePipelines(b.ProbesJson!, "pipelineKey", "pipelineId",
                key => pipelines.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase))?.Id.ToString(), out _);
            index = s.Monitors.FindIndex(m => m.Name == b.Name);
            Upsert(s.Monitors, index, index < 0
                ? new DeployCenterMonitor(Guid.NewGuid(), b.Name!, b.IsEnabled, probes, "Unknown", null, "", "", null, null, now, now)
                : s.Monitors[index] with { IsEnabled = b.IsEnabled, ProbesJson = probes, UpdatedAt = now });
        }

        return new DeployCenterBundleImportSummary(project.Id, bundle.Environments?.Count ?? 0, bundle.Pipelines?.Count ?? 0, bundle.Triggers?.Count ?? 0,
            bundle.Stores?.Count ?? 0, bundle.Monitors?.Count ?? 0, missing);
    }

    /// <summary>Replaces the item at index, or adds it when index is negative.</summary>
    private static void Upsert<T>(List<T> items, int index, T item)
    {
        if (index < 0)
        {
            items.Add(item);
        }
        else
        {
            items[index] = item;
        }
    }

    /// <summary>
    /// Renames the pipeline reference of each probe (pipelineId on this server, pipelineKey in a
    /// bundle) when map knows it; counts the probes renamed. Probes that are not JSON stay as they are.
    /// </summary>
    private static string MapProbePipelines(string probesJson, string from, string to, Func<string, string?> map, out int mapped)
    {
        mapped = 0;
        try
        {
            JsonNode? root = JsonNode.Parse(probesJson);
            foreach (JsonObject probe in ((root as JsonObject)?["probes"] as JsonArray ?? []).OfType<JsonObject>())
            {
                if (probe[from] is JsonValue value && value.TryGetValue(out string? reference) && map(reference) is { } target)
                {
                    probe.Remove(from);
                    probe[to] = target;
                    mapped++;
                }
            }

            return mapped > 0 ? root!.ToJsonString() : probesJson;
        }
        catch (JsonException)
        {
            return probesJson;
        }
    }

    private sealed record ChannelWrite(Guid ProjectId, string? Name, string? Kind, string? ConfigJson, string? Secret, List<string>? Events, bool IsEnabled);

    private sealed record BundleImport(string? Bundle, Dictionary<string, JsonObject>? SettingsOverrides);

    private sealed record Bundle(BundleProject? Project, List<BundleEnvironment>? Environments, List<BundlePipeline>? Pipelines, List<BundleTrigger>? Triggers,
        List<BundleStore>? Stores, List<BundleMonitor>? Monitors);

    private sealed record BundleProject(string? Key, string? Name, string? ProjectType, string? Description);

    private sealed record BundleEnvironment(string? Key, string? Name, JsonNode? Settings, List<string>? Secrets);

    private sealed record BundlePipeline(string? Key, string? Name, string? EnvironmentKey, bool IsEnabled = true);

    private sealed record BundleTrigger(string? PipelineKey, string? Kind, string? CronExpression, string? Description, bool IsEnabled);

    private sealed record BundleStore(string? Platform, string? Name);

    private sealed record BundleMonitor(string? Name, bool IsEnabled, string? ProbesJson);
}
