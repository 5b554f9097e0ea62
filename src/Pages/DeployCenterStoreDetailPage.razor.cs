/*
 * Code-behind for a Blazor page showing one store account. It builds a page model for the routed
 * account id and turns the model's raw values into display text through the localizer L. Those
 * values include platforms, sync times, job types and statuses, release states and secret
 * placeholders. Sync times become relative text measured against the current UTC time.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.Identity;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterStoreDetailPage : LocalizedComponentBase
{
    /// <summary>The store account id, bound from the authored <c>/{AccountId}</c> segment.</summary>
    [Parameter]
    public Guid AccountId { get; set; }

    private DeployCenterStoreDetailPageModel CreateModel(IServiceProvider services)
    {
        // ActivatorUtilities fills the constructor's dependencies from services, and AccountId is
        // assigned only afterwards, so the constructor never sees the route value.
        var model = ActivatorUtilities.CreateInstance<DeployCenterStoreDetailPageModel>(services);
        model.AccountId = AccountId;
        return model;
    }

    private string HeaderDescription(DeployCenterStoreDetailPageModel model)
    {
        var account = model.Account;
        if (account == null)
        {
            // Empty while the account is still null, so the header shows no description.
            return "";
        }

        if (account.LastSyncAt.HasValue)
        {
            // The last-sync text wraps the relative label from SyncLabel.
            return L["DeployCenterAdmin.StoreDetail.LastSync", SyncLabel(account.LastSyncAt)].ToString();
        }

        return L["DeployCenterAdmin.Stores.Sync.Never"].ToString();
    }

    private string PlatformLabel(string platform)
    {
        if (string.IsNullOrEmpty(platform))
        {
            return "";
        }

        // The key is built from the platform name, so "GooglePlay" looks up
        // "DeployCenterAdmin.Stores.Platform.GooglePlay".
        return L["DeployCenterAdmin.Stores.Platform." + platform];
    }

    /// <summary>
    /// Any unlisted platform falls back to the generic "store" icon.
    /// </summary>
    private static string PlatformIcon(string platform) => platform switch
    {
        "AppleAppStore" => "brands fa-apple",
        "GooglePlay" => "brands fa-google-play",
        "MicrosoftStore" => "brands fa-microsoft",
        _ => "store",
    };

    private string SyncLabel(DateTimeOffset? timestamp)
    {
        // RelativeSyncTime returns a resource key and an amount, and the amount is passed as the
        // key's format argument.
        var recency = DeployCenterStoresPageModel.RelativeSyncTime(timestamp, DateTimeOffset.UtcNow);
        return L[recency.Key, recency.Amount];
    }

    private string? SyncAppsTitle(DeployCenterStoreDetailPageModel model)
    {
        // Only Google Play accounts get a title for the app sync action.
        if (!model.IsGooglePlay)
        {
            return null;
        }

        return L["DeployCenterAdmin.StoreDetail.Jobs.SyncAppsDisabledGooglePlay"].ToString();
    }

    /// <summary>
    /// Null rather than "false", so Blazor leaves the attribute out for items that are not
    /// selected.
    /// </summary>
    private static string? AriaCurrent(bool selected) => selected ? "true" : null;

    /// <summary>
    /// For example, this gives "&lt;type&gt; · &lt;status&gt; · &lt;relative time&gt;" from the
    /// job's CreatedAt.
    /// </summary>
    private string JobChipLabel(DeployCenterStoreJob job) =>
        $"{JobTypeLabel(job.Type)} · {JobStatusLabel(job.Status)} · {SyncLabel(job.CreatedAt)}";

    /// <summary>
    /// Unknown job types show their raw type string.
    /// </summary>
    private string JobTypeLabel(string type) => type switch
    {
        "TestConnection" => L["DeployCenterAdmin.StoreDetail.Jobs.TestConnection"].ToString(),
        "SyncApps" => L["DeployCenterAdmin.StoreDetail.Jobs.SyncApps"].ToString(),
        "SyncReleaseStatus" => L["DeployCenterAdmin.StoreDetail.Jobs.SyncReleaseStatus"].ToString(),
        _ => type,
    };

    private string JobStatusLabel(string status) =>
        L["DeployCenterAdmin.StoreDetail.Jobs.Status." + status].ToString();

    private static BadgeAppearance JobAppearance(string status) => status switch
    {
        "Succeeded" => BadgeAppearance.Filled,
        "Failed" => BadgeAppearance.Danger,
        "Running" => BadgeAppearance.Informative,
        _ => BadgeAppearance.Tint,
    };

    /// <summary>
    /// The state is normalized first, so variant spellings share one resource key.
    /// </summary>
    private string ReleaseStateLabel(string state) =>
        L["DeployCenterAdmin.StoreDetail.ReleaseState." + DeployCenterStoreDetailPageModel.NormalizeReleaseState(state)];

    private string SecretPlaceholder(bool configured, string fieldKey)
    {
        // With no stored secret, the field's own prompt is shown; otherwise one shared
        // "configured" placeholder is shown.
        if (!configured)
        {
            return L[fieldKey].ToString();
        }

        return L["DeployCenterAdmin.StoreDetail.Credentials.SecretConfiguredPlaceholder"].ToString();
    }

    /// <summary>
    /// Shows the value at minute precision in its own offset, and an em dash when null.
    /// </summary>
    private static string FormatTimestamp(DateTimeOffset? timestamp) =>
        timestamp?.ToString("yyyy-MM-dd HH:mm") ?? "—";
}
