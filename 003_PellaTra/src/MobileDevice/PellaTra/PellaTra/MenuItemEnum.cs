/*
 * Menu item identifiers counting up by one from SyncNow at 0, so PrivacyPolicy is 15.
 */
namespace PellaTra
{
    public enum MenuItemEnum
    {
         SyncNow = 0
        ,Stats
        ,StartTrip
        ,EndTrip
        ,PhoneHelpdesk
        ,NewMessage
        ,NfcAdmin
        ,CancelSync
        ,NewExpense
        ,MoveToLocation
        ,MoveToDestination
        ,StartExcursion
        ,Settings
        ,BiotouchEnroller
        ,Retask
        ,PrivacyPolicy
    }
}
