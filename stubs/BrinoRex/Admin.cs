// Stand-in for the maker's admin shell contracts: module UI registration, access references and the API client.
using System.Reflection;
using BrinoRex.AccessControl;
using BrinoRex.Admin.Modules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BrinoRex.AccessControl
{
    /// <summary>What a permission allows.</summary>
    public enum AccessAction
    {
        View,
        Admin,
    }

    /// <summary>A permission on a resource.</summary>
    public sealed record AccessPermissionRef(string Resource, AccessAction Action);
}

namespace BrinoRex.Admin.Modules
{
    /// <summary>One link of a module's nav group; the label is a locale key.</summary>
    public sealed record AdminModuleNavItem(string LabelKey, string Route, string Icon, string? BadgeKey, AccessPermissionRef Permission);

    /// <summary>What a module gives the admin shell: its nav group and the assembly whose pages the shell routes.</summary>
    public interface IAdminModuleUi
    {
        string ModuleId { get; }
        string DisplayName { get; }
        string SectionRoute { get; }
        Assembly PagesAssembly { get; }
        bool ServerGated { get; }
        IReadOnlyList<AdminModuleNavItem> NavItems { get; }
        IReadOnlyList<string> RequiredRoles { get; }
        AccessPermissionRef RequiredPermission { get; }
    }

    /// <summary>Module registration.</summary>
    public static class AdminModuleServiceCollectionExtensions
    {
        /// <summary>Registers a module's UI with the shell.</summary>
        public static IServiceCollection AddAdminModuleUi<T>(this IServiceCollection services)
            where T : class, IAdminModuleUi
        {
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IAdminModuleUi, T>());
            return services;
        }
    }
}

namespace BrinoRex.Admin.Services
{
    /// <summary>The HTTP client the shell hands modules; its base address is the Deploy Center API.</summary>
    public sealed class AdminAuthorizedHttpClient : HttpClient
    {
        /// <summary>Sends through the given handler, which the caller keeps.</summary>
        public AdminAuthorizedHttpClient(HttpMessageHandler handler, Uri baseAddress)
            : base(handler, disposeHandler: false)
        {
            BaseAddress = baseAddress;
        }
    }
}

namespace BrinoRex.Admin.Abstractions
{
    /// <summary>Marks the admin abstractions namespace, which the module imports; none of its types are used.</summary>
    public static class AdminAbstractions;
}
