/// <summary>
/// Tab indices of the main panel (UIMain.Open). The other tabs are opened by number: 0 inventory,
/// 1 building, 2 treasures, 3 blueprints, 5 faction.
/// </summary>
public static class UIState
{
    public const int 数据库 = 4;
}
