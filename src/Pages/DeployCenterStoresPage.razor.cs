namespace BrinoRex.DeployCenter.Admin.Pages;

[Route("/admin/deploycenter/stores")]
public partial class DeployCenterStoresPage : LocalizedComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Row the delete confirmation targets; non-null keeps that dialog open. The confirm button
    /// clears it before awaiting the delete, so a second click finds null and cannot delete twice.
    /// </summary>
    private DeployCenterStoreAccount? _pendingDelete;

    private DeployCenterStoresPageModel CreateModel(IServiceProvider services)
        => ActivatorUtilities.CreateInstance<DeployCenterStoresPageModel>(services);

    /// <summary>
    /// The human-readable platform name, or an empty string when no platform is set.
    /// </summary>
    private string PlatformLabel(string platform)
        => string.IsNullOrEmpty(platform) ? "" : L[$"DeployCenterAdmin.Stores.Platform.{platform}"];

    /// <summary>
    /// Unknown or empty platforms fall back to the generic store icon.
    /// </summary>
    private static string PlatformIcon(string platform) => platform switch
    {
        "AppleAppStore" => "brands fa-apple",
        "GooglePlay" => "brands fa-google-play",
        "MicrosoftStore" => "brands fa-microsoft",
        _ => "store",
    };

    /// <summary>Plain text project count, or "All projects" when the account is not restricted.</summary>
    private string AllowedProjectsLabel(DeployCenterStoreAccount account)
        => account.AllowedProjectIds.Count == 0
            ? L["DeployCenterAdmin.Stores.AllowedProjects.All"].ToString()
            : account.AllowedProjectIds.Count.ToString();

    /// <summary>Plain text relative sync time.</summary>
    private string SyncLabel(DateTimeOffset? lastSyncAt)
    {
        // Key and amount come from the model so the relative wording is localized here; with no
        // sync time the model chooses the key.
        var recency = DeployCenterStoresPageModel.RelativeSyncTime(lastSyncAt, DateTimeOffset.UtcNow);
        return L[recency.Key, recency.Amount];
    }

    /// <summary>
    /// Falls back to the raw id when a selected project is absent from the directory, so the option
    /// never shows blank.
    /// </summary>
    private static string ProjectName(DeployCenterStoresPageModel model, Guid id)
        => model.ProjectDirectory.FirstOrDefault(p => p.Id == id)?.Name ?? id.ToString();
}
