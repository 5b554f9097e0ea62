/*
 * Turns a trigger kind, or failing that an operator name, into a short display label. A non-blank
 * kind always wins; only a null or blank kind falls back to the operator.
 */
using System;

namespace BrinoRex.DeployCenter.Admin.Services;

public static class DeployCenterTriggerPresentation
{
    public static string Describe(string? triggerKind, string? triggeredBy)
    {
        string? normalized = triggerKind?.Trim();
        if (!string.IsNullOrWhiteSpace(normalized))
        {
            // Matching ignores case. An unknown kind comes back trimmed with its casing kept, so "
            // Nightly " gives "Nightly". Both import spellings become "Import".
            return normalized.ToLowerInvariant() switch
            {
                "manual" => "Manual",
                "webhook" => "Webhook",
                "schedule" => "Schedule",
                "retry" => "Retry",
                "import" or "bundle-import" => "Import",
                _ => normalized
            };
        }

        string? operatorName = triggeredBy?.Trim();
        // Blank names and the placeholder names are all shown as "System".
        if (string.IsNullOrWhiteSpace(operatorName)
            || operatorName.Equals("unknown", StringComparison.OrdinalIgnoreCase)
            || operatorName.Equals("system", StringComparison.OrdinalIgnoreCase)
            || operatorName.Equals("runner", StringComparison.OrdinalIgnoreCase))
        {
            return "System";
        }

        // The prefix check ignores case, so "Codex-bot" gives "Manual". Any other name is shown
        // trimmed.
        return operatorName.StartsWith("codex-", StringComparison.OrdinalIgnoreCase)
            ? "Manual"
            : operatorName;
    }
}
