// Stand-in Deploy Center server: service monitors. Nothing probes here, so a new monitor stays unknown.
using System.Text.Json;
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private const int MaximumMonitorNameLength = 200;

    static partial void MapMonitors(RouteGroupBuilder api)
    {
        api.MapGet("monitors", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.Monitors.ToList());
            }
        });

        api.MapPost("monitors", (DeployCenterServerState s, MonitorWrite body) =>
        {
            lock (s.Gate)
            {
                if (ValidateMonitor(body) is { } problem)
                {
                    return problem;
                }

                var now = DateTimeOffset.UtcNow;
                var monitor = new DeployCenterMonitor(Guid.NewGuid(), body.Name!.Trim(), body.IsEnabled, body.ProbesJson!,
                    "Unknown", null, null!, null!, null, null, now, now);
                s.Monitors.Add(monitor);
                return Results.Created($"/api/deploycenter/monitors/{monitor.Id}", monitor);
            }
        });

        api.MapPut("monitors/{id:guid}", (DeployCenterServerState s, Guid id, MonitorWrite body) =>
        {
            lock (s.Gate)
            {
                int index = s.Monitors.FindIndex(m => m.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (ValidateMonitor(body) is { } problem)
                {
                    return problem;
                }

                s.Monitors[index] = s.Monitors[index] with
                {
                    Name = body.Name!.Trim(), IsEnabled = body.IsEnabled, ProbesJson = body.ProbesJson!, UpdatedAt = DateTimeOffset.UtcNow,
                };
                return Results.Ok(s.Monitors[index]);
            }
        });

        api.MapPost("monitors/{id:guid}/toggle", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.Monitors.FindIndex(m => m.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                s.Monitors[index] = s.Monitors[index] with { IsEnabled = !s.Monitors[index].IsEnabled, UpdatedAt = DateTimeOffset.UtcNow };
                return Results.Ok(s.Monitors[index]);
            }
        });

        api.MapDelete("monitors/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Monitors.RemoveAll(m => m.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });
    }

    /// <summary>A name of at most 200 characters, and probes the engine can run.</summary>
    private static IResult? ValidateMonitor(MonitorWrite body)
    {
        if (Required(("Name", body.Name), ("ProbesJson", body.ProbesJson)) is { } problem)
        {
            return problem;
        }

        if (body.Name!.Trim().Length > MaximumMonitorNameLength)
        {
            return Invalid("Name", $"Name must be at most {MaximumMonitorNameLength} characters.");
        }

        string? error;
        try
        {
            using var document = JsonDocument.Parse(body.ProbesJson!);
            error = ProbesError(document.RootElement);
        }
        catch (JsonException ex)
        {
            error = "Probes must be valid JSON: " + ex.Message;
        }

        return error is null ? null : Invalid("ProbesJson", error);
    }

    /// <summary>What keeps the engine from running the probes: each needs a known kind and that kind's fields.</summary>
    private static string? ProbesError(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("probes", out var probes)
            || probes.ValueKind != JsonValueKind.Array || probes.GetArrayLength() == 0)
        {
            return "Probes must be an object with a non-empty 'probes' array.";
        }

        int number = 0;
        foreach (var probe in probes.EnumerateArray())
        {
            number++;
            string? kind = probe.ValueKind == JsonValueKind.Object && probe.TryGetProperty("kind", out var k) ? k.ToString() : null;
            string? fault = kind switch
            {
                "http" => Text(probe, "url") is { } url && Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"
                    ? null : "'url' must be an absolute http(s) URL",
                "ssh.process" => !Guid.TryParse(Text(probe, "pipelineId"), out _) ? "'pipelineId' must be a pipeline id"
                    : !(probe.TryGetProperty("stepOrder", out var step) && step.ValueKind == JsonValueKind.Number && step.TryGetInt32(out int order) && order > 0) ? "'stepOrder' must be a positive step number"
                    : string.IsNullOrWhiteSpace(Text(probe, "processPattern")) ? "'processPattern' is required"
                    : null,
                _ => "'kind' must be 'http' or 'ssh.process'",
            };
            if (fault is null && probe.TryGetProperty("timeoutSeconds", out var timeout) && !(timeout.ValueKind == JsonValueKind.Number && timeout.TryGetInt32(out int seconds) && seconds > 0))
            {
                fault = "'timeoutSeconds' must be a positive number";
            }

            if (fault is not null)
            {
                return $"Probe {number}: {fault}.";
            }
        }

        return null;
    }

    private static string? Text(JsonElement probe, string property)
        => probe.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private sealed record MonitorWrite(string? Name, bool IsEnabled, string? ProbesJson);
}
