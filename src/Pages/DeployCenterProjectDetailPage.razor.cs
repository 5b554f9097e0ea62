/*
 * Builds the page model through dependency injection and passes it the project id from the
 * component parameter; three nullable fields keep page state for pending deletes.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.Identity;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

// Project detail page: manage the environments, pipelines and secrets of one project.
// Requires the "admin" role.
public partial class DeployCenterProjectDetailPage : LocalizedComponentBase
{
    private DeployCenterEnvironment? _pendingDeleteEnvironment;
    private DeployCenterPipeline? _pendingDeletePipeline;
    private string? _pendingDeleteSecret;

    /// <summary>
    /// Set by Blazor as a component parameter; CreateModel copies it into each new model.
    /// </summary>
    [Parameter]
    public Guid ProjectId { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    private DeployCenterProjectDetailPageModel CreateModel(IServiceProvider services)
    {
        // ActivatorUtilities fills the model's constructor arguments from the given provider. The
        // Guid is copied at this point, so a later parameter change does not reach a model that
        // already exists.
        var model = ActivatorUtilities.CreateInstance<DeployCenterProjectDetailPageModel>(services);
        model.ProjectId = ProjectId;
        return model;
    }
}
