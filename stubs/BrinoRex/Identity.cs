// Stand-in for the maker's identity types: the signed-in user and the role guard's source.
namespace BrinoRex.Core.Identity;

/// <summary>The signed-in user.</summary>
public interface ICurrentUser
{
    /// <summary>Stable user id.</summary>
    string UserId { get; }

    /// <summary>Name shown to people.</summary>
    string DisplayName { get; }

    /// <summary>Roles the user holds; SxAuthGuard checks them.</summary>
    IReadOnlyList<string> Roles { get; }
}

/// <summary>A fixed user, as the stand-in shell signs one in.</summary>
public sealed record StandInCurrentUser(string UserId, string DisplayName, IReadOnlyList<string> Roles) : ICurrentUser;
