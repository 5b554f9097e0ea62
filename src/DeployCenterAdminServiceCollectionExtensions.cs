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

        DeployCenterAdminLocaleExtensions.AddDeployCenterAdminLocales();
        services.AddAdminModuleUi<DeployCenterAdminModuleUi>();
        services.TryAddScoped(sp => new DeployCenterAdminApiClient(sp.GetRequiredService<BrinoRex.Admin.Services.AdminAuthorizedHttpClient>()));
        services.AddBrinoRexAgentPage<DeployCenterOverviewPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterProjectsPageModel>();
        services.AddBrinoRexAgentPage<DeployCenterProjectDetailPageModel>();
        // services.AddBrinoRexAgentPage<DeployCenterPipelineEditorPageModel>(); (not in the build yet)
        services.AddBrinoRexAgentPage<DeployCenterDeploymentsPageModel>();
        // services.AddBrinoRexAgentPage<DeployCenterRunnersPageModel>(); (not in the build yet)
        services.AddBrinoRexAgentPage<DeployCenterTemplatesPageModel>();
        // services.AddBrinoRexAgentPage<DeployCenterMonitorsPageModel>(); (not in the build yet)
        // services.AddBrinoRexAgentPage<DeployCenterStoresPageModel>(); (not in the build yet)
        // services.AddBrinoRexAgentPage<DeployCenterStoreDetailPageModel>(); (not in the build yet)
        // services.AddBrinoRexAgentPage<DeployCenterTriggersPageModel>(); (not in the build yet)
        // services.AddBrinoRexAgentPage<DeployCenterSettingsPageModel>(); (not in the build yet)
        return services;
    }
}
