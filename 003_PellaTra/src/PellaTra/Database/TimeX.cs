/*
 * Maps one extra-data value recorded against a time. TimeId holds the local key of the owning
 * Time. ApiLogic.ToData(Time, Excursion, TimeX) sends only the definition and list ids, DataCode,
 * DataValue and DataInOut, and takes the transaction and excursion ids from the Time and Excursion
 * passed with it. The remaining columns stay on the phone.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("TimeX")]
    public class TimeX
    {
        [PrimaryKey, AutoIncrement]
        public int TimeXId { get; set; }
        /// <summary>
        /// Used as the id in PUT timex/{id}, and matched by ParsingHelper.ToDb(TimeXData) against
        /// the downloaded data's id.
        /// </summary>
        public long RemoteId { get; set; }
        public int TimeId { get; set; }
        public long TimeXDefId { get; set; }
        /// <summary>
        /// Nullable, so a value not chosen from a list stores NULL and is sent as null.
        /// </summary>
        public long? TimeXDefListId { get; set; }
        public string DataCode { get; set; }
        public string DataValue { get; set; }
        public short DataInOut { get; set; }
        public int? ExcursionId { get; set; }
        public bool IsInSync { get; set; }
        public long RvNo { get; set; }
        public int BatteryLevel { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime Created { get; set; }
        public string CreatedFrom { get; set; }
        public int EmpId { get; set; }
        public int? ExcursionIdKey { get; set; }
        public int IntVal { get; set; }
        public string LinkValue { get; set; }
        public string MetricsR { get; set; }
        public int ModuleId { get; set; }
        public bool? Progressive { get; set; }
        public int? ProjektIdKey { get; set; }
        public int RelationId { get; set; }
        public string StringVal { get; set; }
        public int? SurveyIdKey { get; set; }
        public string Value { get; set; }
        public string ValueFrom { get; set; }
    }
}
