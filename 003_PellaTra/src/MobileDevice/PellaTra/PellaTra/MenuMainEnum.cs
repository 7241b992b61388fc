/*
 * Names the main menu's items by the MenuItemEnum values they share.
 */
namespace PellaTra
{
    // Dispatched by BaseActivity as MenuItemEnum
    enum MenuMainEnum
    {
        Refresh = MenuItemEnum.SyncNow,
        ViewLogs = MenuItemEnum.Stats,
        PhoneHelpdesk = MenuItemEnum.PhoneHelpdesk,
        Stop = MenuItemEnum.CancelSync,
        Settings = MenuItemEnum.Settings
    }
}
