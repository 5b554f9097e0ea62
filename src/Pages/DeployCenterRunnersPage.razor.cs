/*
 * Code-behind for a runner administration page. Static and instance helpers turn runner and token
 * state into badge appearances, localized labels, formatted numbers and render fragments for table
 * cells, while the page model supplies the status, scope and delete rules. Opening a runner
 * records its id and queues focus on the drawer heading, and closing the drawer queues focus back
 * to that runner's row. OnAfterRenderAsync acts on both after the next render, so focus moves only
 * once the target elements exist. A newly created token value can be copied to the clipboard or
 * downloaded as a file named from the token name.
 */
using System.Text;
using BrinoRex.Blazor.Components;
using BrinoRex.DeployCenter.Admin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BrinoRex.DeployCenter.Admin.Pages;

public partial class DeployCenterRunnersPage
{
    /// <summary>
    /// Row element references keyed by runner id, used to return focus to the row whose drawer was
    /// closed.
    /// </summary>
    private readonly Dictionary<Guid, ElementReference> _rowRefs = new();
    private ElementReference _drawerHeading;

    // Pending confirmation targets for the actions that change runner availability or delete.
    private DeployCenterRunner? _pendingDisable;
    private DeployCenterRunner? _pendingAccessRevoke;
    private DeployCenterRunner? _pendingDelete;
    private DeployCenterRunnerToken? _pendingRevoke;
    private bool _pendingProvisioning;
    private bool _tokenCopied;
    /// <summary>
    /// Id of the last runner opened. It is not cleared on close, so each close refocuses the most
    /// recently opened runner's row.
    /// </summary>
    private Guid? _restoreFocusRunnerId;
    /// <summary>
    /// Set when a drawer opens and reset in OnAfterRenderAsync once the heading focus has been
    /// attempted.
    /// </summary>
    private bool _focusDrawerPending;
    private bool _restoreRowFocusPending;

    /// <summary>
    /// Builds the page model through dependency injection, resolving its constructor arguments from
    /// services, and stores the same instance in both fields.
    /// </summary>
    private DeployCenterRunnersPageModel CreateModel(IServiceProvider services) =>
        model = m_Model = ActivatorUtilities.CreateInstance<DeployCenterRunnersPageModel>(services);

    /// <summary>
    /// A token with no expiry never counts as expired, and one expiring exactly now already counts
    /// as expired.
    /// </summary>
    private static bool IsExpired(DeployCenterRunnerToken token) =>
        token.ExpiresAt.HasValue && token.ExpiresAt.Value <= DateTimeOffset.UtcNow;

    /// <summary>
    /// Clamps to 0–100 and shows at most one decimal, so 104.25 gives "100%" and 12.34 gives
    /// "12.3%".
    /// </summary>
    private static string FormatPercent(double value)
        => $"{Math.Clamp(value, 0, 100):0.#}%";

    private static string FormatBytes(long value)
    {
        // Negative sizes are shown as "0 B".
        var bytes = Math.Max(0, value);
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        var unitIndex = 0;
        var scaled = (double)bytes;
        // Divides by 1024 until the value drops below 1024 or TB is reached. For example, 1536
        // gives "1.5 KB", and larger sizes stay in TB, so 1024 TB shows as "1024 TB".
        while (scaled >= 1024 && unitIndex < units.Length - 1)
        {
            scaled /= 1024;
            unitIndex++;
        }
        return $"{scaled:0.#} {units[unitIndex]}";
    }

    // Runner lifecycle status as a badge appearance: idle healthy, busy informative (with an
    // in-ring progress), offline neutral, disabled danger.
    private static BadgeAppearance StatusAppearance(DeployCenterRunner runner)
        => DeployCenterRunnersPageModel.StatusOf(runner) switch
        {
            "Disabled" => BadgeAppearance.Danger,
            "Offline" => BadgeAppearance.Neutral,
            "Busy" => BadgeAppearance.Informative,
            _ => BadgeAppearance.Success,
        };

    /// <summary>
    /// Any status not listed, including null, falls back to neutral.
    /// </summary>
    private static BadgeAppearance ProvisioningStatusAppearance(string status)
        => status switch
        {
            "Succeeded" => BadgeAppearance.Success,
            "Failed" or "Canceled" => BadgeAppearance.Danger,
            "Running" => BadgeAppearance.Informative,
            _ => BadgeAppearance.Neutral,
        };

    /// <summary>
    /// Any status not matched uses the Idle label, in line with the Success fallback in
    /// StatusAppearance.
    /// </summary>
    private string StatusLabel(DeployCenterRunner runner)
        => DeployCenterRunnersPageModel.StatusOf(runner) switch
        {
            "Disabled" => L["DeployCenterAdmin.Runners.Status.Disabled"],
            "Offline" => L["DeployCenterAdmin.Runners.Status.Offline"],
            "Busy" => L["DeployCenterAdmin.Runners.Status.Busy"],
            _ => L["DeployCenterAdmin.Runners.Status.Idle"],
        };

    /// <summary>
    /// Any role other than a case-insensitive "provisioner", including null, is labelled Execution.
    /// </summary>
    private string TokenRoleLabel(string role)
        => string.Equals(role, "provisioner", StringComparison.OrdinalIgnoreCase)
            ? L["DeployCenterAdmin.Runners.Tokens.Role.Provisioner"].ToString()
            : L["DeployCenterAdmin.Runners.Tokens.Role.Execution"].ToString();

    // Colored status badge, with a small in-ring spinner while a job runs.
    private RenderFragment StatusBadge(DeployCenterRunner runner) => builder =>
    {
        // Sequence numbers are fixed per call site so Blazor's diffing can match frames across
        // renders, and the conditional spinner block uses its own range.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sx-dcr-status");
        builder.OpenComponent<SxBadge>(2);
        builder.AddComponentParameter(3, "Appearance", StatusAppearance(runner));
        builder.AddComponentParameter(4, "Content", StatusLabel(runner));
        builder.CloseComponent();
        // The in-ring spinner is presentational — the visible badge text already names it busy.
        if (DeployCenterRunnersPageModel.StatusOf(runner) == "Busy")
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "aria-hidden", "true");
            builder.OpenComponent<SxProgressRing>(7);
            builder.AddComponentParameter(8, "Size", "ControlSize.Small");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    // Up to two well-known capability keys (os, arch) as neutral badges, plus a
    // "+N" chip for the rest. The full set lives in the drawer capability table.
    private RenderFragment CapabilityChips(DeployCenterRunner runner) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sx-dcr-chips");
        // Counts only the well-known keys that are present, so the "+N" chip covers the rest. With
        // os, arch and gpu, two badges and "+1" appear. With only gpu, no badges appear and the
        // chip shows "+1".
        var shown = 0;
        foreach (var key in new[] { "os", "arch" })
        {
            if (runner.Capabilities.TryGetValue(key, out var value))
            {
                shown++;
                builder.OpenComponent<SxBadge>(2);
                builder.AddComponentParameter(3, "Appearance", BadgeAppearance.Neutral);
                builder.AddComponentParameter(4, "Content", value);
                builder.AddComponentParameter(5, "Title", $"{key}={value}");
                builder.CloseComponent();
            }
        }

        var remaining = runner.Capabilities.Count - shown;
        if (remaining > 0)
        {
            builder.OpenComponent<SxBadge>(6);
            builder.AddComponentParameter(7, "Appearance", BadgeAppearance.Neutral);
            builder.AddComponentParameter(8, "Content", $"+{remaining}");
            builder.AddComponentParameter(9, "Title", L["DeployCenterAdmin.Runners.Capabilities.MoreTitle"].ToString());
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    // Pipeline-scope badge for the Pipelines column: restricted (danger, with count) or
    // pipeline scope required (warning); otherwise nothing.
    private RenderFragment AclBadge(DeployCenterRunner runner) => builder =>
    {
        // The wrapper span is always emitted, even when no badge applies. Restricted takes
        // precedence over scope required.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sx-dcr-acl-chip");
        if (DeployCenterRunnersPageModel.IsRestricted(runner))
        {
            builder.OpenComponent<SxBadge>(2);
            builder.AddComponentParameter(3, "Appearance", BadgeAppearance.Danger);
            // The number of allowed pipelines is passed as the format argument of the localized
            // text.
            builder.AddComponentParameter(4, "Content",
                L["DeployCenterAdmin.Runners.Acl.RestrictedBadge", DeployCenterRunnersPageModel.AllowedPipelinesOf(runner).Count].ToString());
            builder.AddComponentParameter(5, "Title", L["DeployCenterAdmin.Runners.Acl.RestrictedTitle"].ToString());
            builder.CloseComponent();
        }
        else if (DeployCenterRunnersPageModel.RequiresPipelineScope(runner))
        {
            builder.OpenComponent<SxBadge>(6);
            builder.AddComponentParameter(7, "Appearance", BadgeAppearance.Warning);
            builder.AddComponentParameter(8, "Content", L["DeployCenterAdmin.Runners.Acl.ScopeRequiredBadge"].ToString());
            builder.AddComponentParameter(9, "Title", L["DeployCenterAdmin.Runners.Acl.ScopeRequiredTitle"].ToString());
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The tooltip tells the user why delete is blocked when the model forbids it.
    /// </summary>
    private string DeleteTitle(DeployCenterRunner runner)
        => DeployCenterRunnersPageModel.CanDelete(runner)
            ? L["DeployCenterAdmin.Runners.Detail.Delete"]
            : L["DeployCenterAdmin.Runners.Detail.DeleteBlocked"];

    private void HandleOpenRunner(DeployCenterRunnersPageModel model, Guid runnerId)
    {
        // Focus state changes only when the model accepts the id. If OpenRunner returns false,
        // nothing is queued.
        if (model.OpenRunner(runnerId))
        {
            _restoreFocusRunnerId = runnerId;
            _focusDrawerPending = true;
        }
    }

    private void HandleDrawerClose(DeployCenterRunnersPageModel model)
    {
        model.CloseRunner();
        // Focus is queued here instead of applied, because the row is refocused only after the
        // page rerenders without the drawer.
        _restoreRowFocusPending = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Each flag is cleared before awaiting, so a later render does not repeat the move. Errors
        // from FocusAsync, such as an element that is not rendered, are ignored.
        if (_focusDrawerPending)
        {
            _focusDrawerPending = false;
            try { await _drawerHeading.FocusAsync(); } catch { }
        }

        if (_restoreRowFocusPending)
        {
            _restoreRowFocusPending = false;
            // The row is refocused only if a runner was opened earlier and its row reference was
            // captured.
            if (_restoreFocusRunnerId is { } runnerId && _rowRefs.TryGetValue(runnerId, out var rowRef))
            {
                try { await rowRef.FocusAsync(); } catch { }
            }
        }
    }

    private async Task CopyTokenAsync(DeployCenterRunnersPageModel model)
    {
        // Does nothing when no token value is held, so the copied flag is not set.
        if (model.CreatedTokenValue is not { } value)
        {
            return;
        }

        // _tokenCopied is set only after the clipboard call returns. If the call throws, the
        // exception propagates and the flag stays false.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", value);
        _tokenCopied = true;
    }

    private async Task DownloadTokenFileAsync(DeployCenterRunnersPageModel model)
    {
        if (model.CreatedTokenValue is not { } value)
        {
            return;
        }

        // Download through a script-created object URL.
        var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        // The value is base64 encoded so it enters the script text as letters, digits, '+', '/'
        // and '='. The script decodes it back into bytes, wraps them in a Blob, clicks a temporary
        // link carrying the derived name, and then revokes the object URL.
        var fileName = RegistrationTokenFileName(model.NewTokenName);
        try
        {
            // Any script failure is swallowed, so the download attempt never surfaces an error to
            // the page.
            await JS.InvokeVoidAsync(
                "eval",
                "(function(b64,name){" +
                "const bytes=Uint8Array.from(atob(b64),c=>c.charCodeAt(0));" +
                "const blob=new Blob([bytes],{type:'application/octet-stream'});" +
                "const url=URL.createObjectURL(blob);" +
                "const a=document.createElement('a');a.href=url;a.download=name;" +
                "document.body.appendChild(a);" +
                "a.click();a.remove();URL.revokeObjectURL(url);" +
                $"}})('{encoded}','{fileName}')");
        }
        catch
        {
            // Clipboard copy remains available when the browser blocks script downloads.
        }
    }

    /// <summary>
    /// After this method runs, the slug holds only letters, digits and single inner hyphens.
    /// Letters can include non-ASCII ones, because char.IsLetterOrDigit accepts them.
    /// </summary>
    private static string RegistrationTokenFileName(string name)
    {
        // Lowercases the name and turns every non-letter, non-digit into a hyphen, then trims and
        // collapses hyphen runs. For example, "Build Box #1" becomes "build-box--1", then
        // "build-box-1", giving "brinorex-runner-build-box-1.token". A null or all-symbol name
        // yields "brinorex-runner-registration.token".
        var slug = new string((name ?? string.Empty).Trim().ToLowerInvariant()
                                 .Select(character => char.IsLetterOrDigit(character) ? character : '-')
                                 .ToArray())
            .Trim('-');
        // Replace handles pairs in a single pass, so longer runs need more than one pass. For
        // example, "a----b" becomes "a--b" and then "a-b".
        while (slug.Contains("--", StringComparison.Ordinal))
        {
            slug = slug.Replace("--", "-", StringComparison.Ordinal);
        }

        return $"brinorex-runner-{(slug.Length == 0 ? "registration" : slug)}.token";
    }
}
