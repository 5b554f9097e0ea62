namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterDeploymentsPage
{
    /// <summary>Natural pixel width of the lane timeline.</summary>
    private const int LaneTimelineWidth = 640;
}
