// Stand-in for the maker's agent metadata: attributes that describe page models to an assistant, and their registration.
using Microsoft.Extensions.DependencyInjection;

namespace BrinoRex.AI.Abstractions
{
    /// <summary>How risky an agent action is.</summary>
    public enum BrinoRexToolRiskLevel
    {
        Low,
        Medium,
        Moderate,
        High,
        Operate,
        Destructive,
        Confirmation,
        Danger,
        Mutating,
        External,
        NeedsApproval,
        Write,
    }
}

namespace BrinoRex.AI.Abstractions.Capabilities
{
    /// <summary>Describes a page model as an agent object.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SxAgentObjectAttribute(string displayName) : Attribute
    {
        public string DisplayName { get; } = displayName;
        public string? Name { get; set; }
        public string? Description { get; set; }
    }

    /// <summary>The route of a page model.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SxAgentRouteAttribute(string route) : Attribute
    {
        public string Route { get; } = route;
        public string? DisplayName { get; set; }
    }

    /// <summary>State an agent may read.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SxAgentStateAttribute(string description) : Attribute
    {
        public string Description { get; } = description;
    }

    /// <summary>State hidden from agents.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SxAgentIgnoreAttribute(string reason) : Attribute
    {
        public string Reason { get; } = reason;
    }

    /// <summary>An action an agent may run.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SxAgentActionAttribute(string description) : Attribute
    {
        public string Description { get; } = description;
        public string? Name { get; set; }
        public string? Domain { get; set; }
        public bool ReadOnly { get; set; }
        public BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel Risk { get; set; }
    }
}

namespace BrinoRex.Blazor.Presentation.Agent
{
    /// <summary>Agent page registration; no agent runs in the stand-in, so nothing is registered.</summary>
    public static class AgentPageServiceCollectionExtensions
    {
        public static IServiceCollection AddBrinoRexAgentPage<T>(this IServiceCollection services)
            where T : class => services;
    }
}
