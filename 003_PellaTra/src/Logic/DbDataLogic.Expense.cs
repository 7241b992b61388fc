/*
 * Merges an ExpenseData received from the API into the local Expense table, matching on RemoteId.
 * A missing record is created and filled; an existing one is overwritten only when its status
 * differs from the incoming one and ShouldUpdateExpenseStatus still allows changes. The local
 * Expense is returned, or null for null input.
 */
using PellaTra.Db;
using Shared.Api;
using System;
using System.Linq;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        /// <summary>
        /// False for null and for expenses already SubmittedForPayment or Processed, which a sync
        /// must no longer change.
        /// </summary>
        public static bool ShouldUpdateExpenseStatus(Expense expense)
        {
            return expense != null && expense.Status != (short)ExpenseData.ExpenseStatuses.SubmittedForPayment && expense.Status != (short)ExpenseData.ExpenseStatuses.Processed;
        }

        public static Expense InsertExpense(ExpenseData expense_data)
        {
            if (expense_data != null)
            {
                // If several rows shared this RemoteId, only the first would be merged.
                Expense expense = Helper.Connection.Table<Expense>().FirstOrDefault(p => p.RemoteId == expense_data.id);
                //We should update the expense if the record is missing, or if the status is different AND the expense is neither submitted for payment nor processed
                bool update_existing = expense == null || expense.Status != expense_data.status && ShouldUpdateExpenseStatus(expense);

                if (expense == null)
                {
                    expense = new Expense();
                    // The blank row is stored before it is filled so the Update below has a row to
                    // write to; update_existing is true here, so the row always gets filled.
                    Helper.Connection.Insert(expense);
                }

                // Example: stored status Processed and a different incoming status make
                // ShouldUpdateExpenseStatus false, so the stored row is returned unchanged; a
                // matching status also skips the copy, even if amounts differ.
                if (update_existing)
                {
                    expense.CreatedFrom = expense_data.createdFrom;
                    expense.Amount = expense_data.amount;
                    expense.ExpenseTypeId = expense_data.expensetypeid;
                    expense.Date = expense_data.date;
                    expense.Status = expense_data.status;
                    expense.EmpId = expense_data.empId;
                    expense.IsActive = expense_data.isActive;
                    expense.Km = expense_data.km;
                    expense.TollFees = expense_data.tollFees;
                    expense.TaxiFees = expense_data.taxiFees;
                    expense.ParkingFees = expense_data.parkingFees;
                    expense.FiscalYear = expense_data.fiscalYear;
                    expense.FiscalYearPeriod = expense_data.fiscalYearPeriod;
                    expense.AccommodationCost = expense_data.accommodationCost;
                    expense.AccommodationEmpId = expense_data.accommodationEmpId;
                    expense.EmpUnionId = expense_data.empUnionId;
                    expense.OtherCosts = expense_data.otherCosts;
                    expense.OtherCostsCaption = expense_data.otherCostsCaption;
                    expense.OtherCurrency = expense_data.otherCurrency;
                    expense.RefundDate = expense_data.refundDate;
                    expense.Currency = expense_data.currency;
                    expense.RefundAmount = expense_data.refundAmount;


                    expense.RefundComment = expense_data.refundComment;

                    expense.RemoteId = expense_data.id;

                    expense.LastUpdate = DateTime.UtcNow;

                    Helper.Connection.Update(expense);
                }


                return expense;
            }

            return null;
        }
    }
}
