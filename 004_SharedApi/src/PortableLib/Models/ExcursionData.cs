/*
 * Carries one excursion record in two shapes side by side: lowercase ids and string timestamps,
 * and camelCase DateTime, city, kilometre and status fields, none derived from another.
 */
using System;

namespace Shared.Api
{
    public class ExcursionData
    {
        public long id { get; set; }
        public long transactionid { get; set; }
        public string startdatetime { get; set; }
        public string enddatetime { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
        public int empId { get; set; }
        public int endCityId { get; set; }
        /// <summary>
        /// endDate is nullable but startDate is not, so an unset startDate reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime? endDate { get; set; }
        public int endKm { get; set; }
        public bool isActive { get; set; }
        public int startCityId { get; set; }
        public DateTime startDate { get; set; }
        public int startKm { get; set; }
        public int status { get; set; }
    }
}
