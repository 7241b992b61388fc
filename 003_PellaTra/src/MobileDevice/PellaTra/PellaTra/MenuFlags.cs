namespace PellaTra
{
    // Dispatched by BaseActivity as MenuItemEnum
    enum MenuFlags
    {
        HelpOption = MenuItemEnum.Stats,
        RequestService = MenuItemEnum.PhoneHelpdesk,
        ClockOffOption = MenuItemEnum.NewExpense
    }
}
