/*
 * Wires the deploy-center admin module into dependency injection: it registers locales, the module
 * UI descriptor, a scoped API client built on the admin authorized HTTP client, and twelve agent
 * page models, returning the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using BrinoRex.Admin.Modules;
using BrinoRex.Blazor.Presentation.Agent;
using BrinoRex.DeployCenter.Admin.Pages;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin;

public static class DeployCenterAdminServiceCollectionExtensions
{
    public static IServiceCollection AddBrinoRexDeployCenterAdmin(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Locale registration is static and guarded, so calling this method again does not add a
        // second provider.
        DeployCenterAdminLocaleExtensions.AddDeployCenterAdminLocales();
        services.AddAdminModuleUi<DeployCenterAdminModuleUi>();
        // TryAddScoped keeps any existing DeployCenterAdminApiClient registration; the factory
        // resolves AdminAuthorizedHttpClient in each scope and throws at resolution if it is not
        // registered.
        services.TryAddScoped(sp => new DeployCenterAdminApiClient(sp.GetRequiredService<BrinoRex.Admin.Services.AdminAuthorizedHttpClient>()));
        services.AddBrinoRexAgentPage<DeployCenterOverviewPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterProjectsPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterProjectDetailPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterPipelineEditorPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterDeploymentsPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterRunnersPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterTemplatesPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterMonitorsPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterStoresPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterStoreDetailPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterTriggersPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterSettingsPageModel>();
        return services;
    }
}
