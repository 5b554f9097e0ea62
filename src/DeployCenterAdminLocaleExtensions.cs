/*
 * Adds this assembly's embedded locale resources to the localizer as a provider, at most once,
 * guarded by a static flag.
 */
using BrinoRex.Core;
using BrinoRex.Core.Localization;

namespace BrinoRex.DeployCenter.Admin;

public static class DeployCenterAdminLocaleExtensions
{
    private static bool _initialized;

    public static void AddDeployCenterAdminLocales(int priority = 12)
    {
        // Later calls return early, so a different priority passed afterwards is ignored.
        if (_initialized) return;
        _initialized = true;

        BrinoRexLocalizer.AddProvider(new EmbeddedResourceProvider(
            typeof(DeployCenterAdminLocaleExtensions).Assembly,
            "BrinoRex.DeployCenter.Admin.Resources.Locales",
            priority));
    }
}
