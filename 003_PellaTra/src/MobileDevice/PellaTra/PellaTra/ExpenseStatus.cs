/*
 * Expense states stored as a short: Logged 0, Submitted 1, Processed 2, Billed 3.
 */
namespace PellaTra
{
    enum ExpenseStatus : short
    {
        Logged = 0,
        Submitted,
        Processed,
        Billed
    }
}
