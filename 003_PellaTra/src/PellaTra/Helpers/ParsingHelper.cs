/*
 * Finds the local row matching a record downloaded from the server. The message, expense and
 * time-extra lookups filter DbLogic.GetAll in memory with FirstOrDefault, so each returns null
 * when no row matches. Messages, expenses and time extras are matched on RemoteId, definitions on
 * TimeXDefId, and expense types and audits through DbLogic's own lookups.
 */
using PellaTra.Db;
using PellaTra.Logic;
using Shared.Api;
using System.Linq;

namespace PellaTra.Helpers
{
    public static class ParsingHelper
    {
        public static Message MessageDataToMessage(MessageData data)
        {
            return DbLogic.GetAll<Message>().FirstOrDefault(p => p.RemoteId == data.id);
        }

        public static Expense ExpenseDataToExpense(ExpenseData data)
        {
            return DbLogic.GetAll<Expense>().FirstOrDefault(p => p.RemoteId == data.id);
        }

        public static ExpenseType ExpenseTypeDataToExpenseType(ExpenseTypeData data)
        {
            return DbLogic.GetExpenseType(data.id);
        }

        public static TimeX ToDb(this TimeXData data)
        {
            return DbLogic.GetAll<TimeX>().FirstOrDefault(p => p.RemoteId == data.id);
        }

        public static TimeXDef ToDb(this TimeXDefData data)
        {
            return DbLogic.GetAll<TimeXDef>().FirstOrDefault(p => p.TimeXDefId == data.id);
        }

        public static Audit RetrieveFromJson(this AuditData data)
        {
            return DbLogic.GetAudit(data.auditid);
        }
    }
}
