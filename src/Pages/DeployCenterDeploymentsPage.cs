namespace BrinoRex.DeployCenter.Admin.Pages;

using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using BrinoRex.Admin.Services;
using BrinoRex.Admin.Services.Commands;
using BrinoRex.Blazor.Components;

/// <summary>
/// Deployments work-queue page. Selecting a deployment shows a detail panel
/// with trigger, cancel, retry, approve and reject actions.
/// </summary>
[Route("/admin/deploycenter/deployments")]
public partial class DeployCenterDeploymentsPage : LocalizedComponentBase
{
    /// <summary>
    /// Route prefix of this page; keep it equal to the value in the Route attribute so links built
    /// from it reach the same page.
    /// </summary>
    private const string BasePath = "/admin/deploycenter/deployments";

    /// <summary>
    /// Declared non-null without a value, so it must be assigned before first render reads it.
    /// </summary>
    private DeployCenterDeploymentsPageModel _model = null!;

    // Trigger form and confirmation state.
    private bool _showTrigger;
    /// <summary>
    /// Each flag shows its own confirmation prompt for the selected deployment.
    /// </summary>
    private bool _confirmCancel;
    private bool _confirmRetry;
    private bool _showRetryFromStep;
    private bool _confirmRetryFailedJobs;
    private bool _confirmBatchArchive;
    private bool _confirmApprove;
    private bool _confirmReject;
    /// <summary>
    /// Step order the retry starts from, used with the retry-from-step prompt.
    /// </summary>
    private int _retryStepOrder;

    /// <summary>
    /// Keeps the trigger query parameter from reopening the form on later parameter sets.
    /// </summary>
    private bool _triggerParamHandled;

    // Status filter (empty string = all statuses)
    private const string AllStatusesSentinel = "";

    // Stable DOM ids of the view tabs.
    private const string GraphTabDomId   = "sx-dcd-view-graph";
    private const string LanesTabDomId   = "sx-dcd-view-lanes";
    private const string ArtifactsTabDomId = "sx-dcd-view-artifacts";

    // Timeline lanes chart geometry.
    private const int LaneHeaderWidth = 160;
    /// <summary>
    /// Lane sizes in pixels: a row is 32 high under a 24 axis, so three lanes need 24 + 3 × 32 + 8
    /// = 128.
    /// </summary>
    private const int LaneRowHeight = 32;
    private const int LaneAxisHeight = 24;
    private const int LanePadRight = 16;
    private const int LanePadBottom = 8;
    private const int LaneBarInset = 6;
}
