/*
 * Defines expense records and expense types as plain property bags; ExpenseData nests a status
 * enum and keeps lowercase fields beside a camelCase set such as amount, date and empId, stored
 * separately with no mapping between them.
 */
using System;

namespace Shared.Api
{
    public class ExpenseData
    {
        /// <summary>
        /// The members take the implicit values SubmittedForPayment = 0 and Processed = 1;
        /// inserting a member ahead of them shifts those numbers.
        /// </summary>
        public enum ExpenseStatuses
        {
            SubmittedForPayment,
            Processed
        }

        public long id { get; set; }
        public long peopleid { get; set; }
        public int expensetypeid { get; set; }
        /// <summary>
        /// datetime and statusdatetime are unparsed strings, whereas date and refundDate below are
        /// DateTime values.
        /// </summary>
        public string datetime { get; set; }
        public decimal value { get; set; }
        public string notes { get; set; }
        public long? siteid { get; set; }
        /// <summary>
        /// status is a short, not ExpenseStatuses, so moving between them needs a cast:
        /// (short)ExpenseStatuses.Processed gives 1.
        /// </summary>
        public short status { get; set; }
        public string statusdatetime { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
        public decimal accommodationCost { get; set; }
        public int accommodationEmpId { get; set; }
        public decimal amount { get; set; }
        public string createdFrom { get; set; }
        public string currency { get; set; }
        public DateTime date { get; set; }
        public int empId { get; set; }
        public int empUnionId { get; set; }
        public int fiscalYear { get; set; }
        public int fiscalYearPeriod { get; set; }
        public bool isActive { get; set; }
        public decimal km { get; set; }
        public decimal otherCosts { get; set; }
        public string otherCostsCaption { get; set; }
        public string otherCurrency { get; set; }
        public decimal parkingFees { get; set; }
        public decimal refundAmount { get; set; }
        public string refundComment { get; set; }
        public DateTime? refundDate { get; set; }
        public decimal taxiFees { get; set; }
        public decimal tollFees { get; set; }
    }

    public class ExpenseTypeData
    {
        public int id { get; set; }
        public string description { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
        public string name { get; set; }
    }
}
