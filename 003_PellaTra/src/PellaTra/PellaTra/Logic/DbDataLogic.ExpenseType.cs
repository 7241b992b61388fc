/*
 * Saves one expense type from its data object. The row is found by ExpenseTypeId and inserted with
 * only that id when missing, then it gets the name and active flag and is written with Update.
 */
using PellaTra.Db;
using Shared.Api;
using System.Linq;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static ExpenseType InsertExpenseType(ExpenseTypeData myItem)
        {
            var expenseType = Helper.Connection.Table<ExpenseType>().FirstOrDefault(p => p.ExpenseTypeId == myItem.id);

            if (expenseType == null)
            {
                expenseType = new ExpenseType { ExpenseTypeId = myItem.id };
                Helper.Connection.Insert(expenseType);
            }

            expenseType.Name = myItem.name;
            expenseType.Active = myItem.isactive;

            Helper.Connection.Update(expenseType);

            return expenseType;
        }
    }
}
