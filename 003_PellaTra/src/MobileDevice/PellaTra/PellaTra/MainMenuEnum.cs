/*
 * Main-menu names, each sharing the number of a MenuItemEnum member.
 */
namespace PellaTra
{
    // Dispatched by BaseActivity as MenuItemEnum
    enum MainMenuEnum
    {
        MnuRefresh = MenuItemEnum.SyncNow,
        MnuHelpdesk = MenuItemEnum.PhoneHelpdesk,
        MnuCallCenter = MenuItemEnum.NewMessage,
        MnuLogout = MenuItemEnum.Settings
    }
}
