/*
 * Serves the admin projects route, tracks which project awaits archive confirmation and builds its
 * page model from a service provider.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

[Route("/admin/deploycenter/projects")]
public partial class DeployCenterProjectsPage
{
    /// <summary>
    /// Set by Blazor injection after construction, so it stays null until then.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    // Project awaiting archive confirmation (null → no confirmation dialog open).
    private DeployCenterProject? _pendingArchive;

    /// <summary>
    /// ActivatorUtilities fills the model's constructor parameters from registered services,
    /// throwing if one cannot be resolved.
    /// </summary>
    private DeployCenterProjectsPageModel CreateModel(IServiceProvider services)
        => ActivatorUtilities.CreateInstance<DeployCenterProjectsPageModel>(services);
}
