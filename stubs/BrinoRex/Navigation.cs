// Stand-in for the maker's navigation menus: the notification states the module names.
namespace BrinoRex.Blazor.CoreUI.Navigation.Menus;

/// <summary>How a notification is shown.</summary>
public enum NotificationState
{
    Warning,
}
