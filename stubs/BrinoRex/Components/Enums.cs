// Stand-in for the maker's component enums: the members the module's files name.
namespace BrinoRex.Blazor.Components;

public enum ControlSize { None, Small, Medium, Large }

public enum StackOrientation { Vertical, Horizontal }

public enum HorizontalAlignment { Stretch, Center, End }

public enum VerticalAlignment { Center }

public enum ButtonImportance { Primary, Secondary }

public enum ButtonAppearance { Transparent, Secondary }

public enum MessageIntent { Danger }

public enum DataGridRowSize { Medium }

public enum DataGridAlign { End }

public enum TypographyVariant { Body1, Caption1, Title3 }

public enum BadgeAppearance { Success, Neutral }

public enum MenuPlacement { Bottom }

public enum MenuAlignment { End }
