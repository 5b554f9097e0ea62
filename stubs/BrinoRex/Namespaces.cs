// Stand-in for framework namespaces the module's files import without using a type from them: one marker each.
namespace BrinoRex.AI.Agents
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.Blazor.WebIDE.Services
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.PageResult
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.Blazor.Components.Graph
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}
namespace BrinoRex.Admin.Services.Commands
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.Admin.Shell.Services
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.Blazor.Components.I18n
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}

namespace BrinoRex.Blazor.Services
{
    /// <summary>Marks the namespace.</summary>
    public static class NamespaceMarker;
}
