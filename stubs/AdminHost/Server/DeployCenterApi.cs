// Stand-in Deploy Center server: the REST API the module's client calls, doing the work on the in-memory state.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

/// <summary>Maps <c>api/deploycenter/</c>.</summary>
public static partial class DeployCenterApi
{
    /// <summary>Maps every endpoint of the stand-in server.</summary>
    public static void MapDeployCenterApi(this WebApplication app)
    {
        RouteGroupBuilder api = app.MapGroup("api/deploycenter");
        MapProjects(api);
        MapProjectDetail(api);
        MapOverview(api);
        MapPipelineEditor(api);
        MapDeployments(api);
        MapRunners(api);
        MapTriggers(api);
        MapMonitors(api);
        MapStores(api);
        MapSettings(api);
    }

    // Each area maps its endpoints in a part of its own (DeployCenterApi.Area.cs).
    static partial void MapPipelineEditor(RouteGroupBuilder api);
    static partial void MapDeployments(RouteGroupBuilder api);
    static partial void MapRunners(RouteGroupBuilder api);
    static partial void MapTriggers(RouteGroupBuilder api);
    static partial void MapMonitors(RouteGroupBuilder api);
    static partial void MapStores(RouteGroupBuilder api);
    static partial void MapSettings(RouteGroupBuilder api);

    /// <summary>A validation problem naming each required field that is blank, or null when none is.</summary>
    private static IResult? Required(params (string Field, string? Value)[] fields)
    {
        var errors = fields.Where(f => string.IsNullOrWhiteSpace(f.Value))
            .ToDictionary(f => f.Field, f => new[] { $"{f.Field} is required." });
        return errors.Count > 0 ? Results.ValidationProblem(errors) : null;
    }

    /// <summary>A validation problem on one field.</summary>
    private static IResult Invalid(string field, string message)
        => Results.ValidationProblem(new Dictionary<string, string[]> { [field] = [message] });

    private static void MapProjects(RouteGroupBuilder api)
    {
        api.MapGet("projects", (DeployCenterServerState s, bool includeArchived = false) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.Projects.Where(p => includeArchived || p.IsActive).ToList());
            }
        });

        api.MapGet("projects/{id:guid}", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.Projects.FirstOrDefault(p => p.Id == id) is { } project ? Results.Ok(project) : Results.NotFound();
            }
        });

        api.MapPost("projects", (DeployCenterServerState s, DeployCenterProject body) =>
        {
            lock (s.Gate)
            {
                if (ValidateProject(s, null, body.Name, body.Key) is { } problem)
                {
                    return problem;
                }

                var project = body with { Id = Guid.NewGuid(), Name = body.Name.Trim(), Key = body.Key.Trim(), IsActive = true };
                s.Projects.Add(project);
                return Results.Created($"/api/deploycenter/projects/{project.Id}", project);
            }
        });

        api.MapPut("projects/{id:guid}", (DeployCenterServerState s, Guid id, ProjectUpdate body) =>
        {
            lock (s.Gate)
            {
                int index = s.Projects.FindIndex(p => p.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                if (ValidateProject(s, id, body.Name, body.Key) is { } problem)
                {
                    return problem;
                }

                s.Projects[index] = s.Projects[index] with
                {
                    Name = body.Name!.Trim(), Key = body.Key!.Trim(), ProjectType = body.ProjectType ?? "Web", Description = body.Description,
                };
                return Results.Ok(s.Projects[index]);
            }
        });

        api.MapPost("projects/{id:guid}/archive", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                int index = s.Projects.FindIndex(p => p.Id == id);
                if (index < 0)
                {
                    return Results.NotFound();
                }

                s.Projects[index] = s.Projects[index] with { IsActive = false };
                return Results.NoContent();
            }
        });
    }

    /// <summary>Name and key are required; a key is unique across all projects, archived ones included.</summary>
    private static IResult? ValidateProject(DeployCenterServerState s, Guid? id, string? name, string? key)
    {
        if (Required(("Name", name), ("Key", key)) is { } problem)
        {
            return problem;
        }

        return s.Projects.Any(p => p.Id != id && string.Equals(p.Key, key!.Trim(), StringComparison.OrdinalIgnoreCase))
            ? Invalid("Key", $"A project with the key '{key!.Trim()}' already exists.")
            : null;
    }

    private sealed record ProjectUpdate(string? Name, string? Key, string? ProjectType, string? Description);
}
