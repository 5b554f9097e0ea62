/*
 * Describes the deploy-center section to the admin shell: its identifier, base route, the assembly
 * holding its pages, a list of eight navigation entries, and the role and permission required for
 * the module as a whole.
 */
using System.Reflection;
using BrinoRex.Admin.Modules;
using BrinoRex.AccessControl;

namespace BrinoRex.DeployCenter.Admin;

public sealed class DeployCenterAdminModuleUi : IAdminModuleUi
{
    /// <summary>
    /// ModuleId returns this constant, so other code can refer to the identifier without an
    /// instance.
    /// </summary>
    public const string ModuleIdValue = "deploycenter";

    public string ModuleId => ModuleIdValue;
    /// <summary>
    /// Holds a dotted key in the same form as the nav item labels rather than literal display text.
    /// </summary>
    public string DisplayName => "DeployCenterAdmin.Nav.Group";
    public string SectionRoute => "/admin/deploycenter";
    public Assembly PagesAssembly => typeof(DeployCenterAdminModuleUi).Assembly;
    public bool ServerGated => false;

    /// <summary>
    /// Each entry pairs a label key, a route under SectionRoute, an icon name, an unset fourth
    /// argument and a View permission on its own deploycenter.* resource.
    /// </summary>
    public IReadOnlyList<AdminModuleNavItem> NavItems { get; } =
    [
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Projects", "/admin/deploycenter/projects", "folder-tree", null, new AccessPermissionRef("deploycenter.projects", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Deployments", "/admin/deploycenter/deployments", "history", null, new AccessPermissionRef("deploycenter.deployments", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Runners", "/admin/deploycenter/runners", "microchip", null, new AccessPermissionRef("deploycenter.runners", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Triggers", "/admin/deploycenter/triggers", "wave-square", null, new AccessPermissionRef("deploycenter.triggers", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Templates", "/admin/deploycenter/templates", "book", null, new AccessPermissionRef("deploycenter.templates", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Monitors", "/admin/deploycenter/monitors", "layer-group", null, new AccessPermissionRef("deploycenter.monitors", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Stores", "/admin/deploycenter/stores", "store", null, new AccessPermissionRef("deploycenter.stores", AccessAction.View)),
        new AdminModuleNavItem("DeployCenterAdmin.Nav.Settings", "/admin/deploycenter/settings", "gear", null, new AccessPermissionRef("deploycenter.settings", AccessAction.View)),
    ];

    public IReadOnlyList<string> RequiredRoles { get; } = ["admin"];
    /// <summary>
    /// The module as a whole asks for the "admin" role and the Admin action on the bare
    /// "deploycenter" resource, while each nav entry asks only for View on its sub-resource.
    /// </summary>
    public AccessPermissionRef RequiredPermission { get; } = new("deploycenter", AccessAction.Admin);
}
