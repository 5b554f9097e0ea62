// Stand-in Deploy Center server: the dashboard summary, the execution log and the step template library.
using BrinoRex.DeployCenter.Admin.Services;

namespace AdminHost.Server;

public static partial class DeployCenterApi
{
    private static void MapOverview(RouteGroupBuilder api)
    {
        api.MapGet("dashboard/summary", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(new DeployCenterDashboardSummary(
                    "Healthy", s.Projects.Count(p => p.IsActive), s.Executions.Count(e => !e.IsArchived), s.Monitors.Count, DateTimeOffset.UtcNow));
            }
        });

        api.MapGet("executions", (DeployCenterServerState s, int limit = 50, bool includeArchived = false) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.Executions.Where(e => includeArchived || !e.IsArchived)
                    .OrderByDescending(e => e.CreatedAt).Take(limit).ToList());
            }
        });

        api.MapGet("step-templates", (DeployCenterServerState s) =>
        {
            lock (s.Gate)
            {
                return Results.Ok(s.StepTemplates.OrderBy(t => t.Name).ToList());
            }
        });

        api.MapGet("step-templates/{id:guid}/versions/latest", (DeployCenterServerState s, Guid id) =>
        {
            lock (s.Gate)
            {
                return s.StepTemplateVersions.Where(v => v.TemplateId == id).MaxBy(v => v.Version) is { } version
                    ? Results.Ok(version)
                    : Results.NotFound();
            }
        });
    }
}
