/*
 * Maps one login/logout record. TimeId is the local key that SQLite assigns, and RemoteId holds
 * the server's id. ApiLogic sends RemoteId as the transaction id of TimeX, excursion and survey
 * response uploads, and as the id in PUT time/{id}. ApiLogic.ToData(Time) sends most columns;
 * RvNo, Active, EmpId, Status, ProviderCode, IsInSync and the auto-logout handled flag stay local.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Time")]
    public class Time
    {
        [PrimaryKey, AutoIncrement]
        public int TimeId { get; set; }
        public long RemoteId { get; set; }
        /// <summary>
        /// Sent as its string form in the uniqueid field.
        /// </summary>
        public Guid UniqueId { get; set; }
        public long EmployeeId { get; set; }
        public DateTime LoginDateTime { get; set; }
        /// <summary>
        /// Null while no logout is stored, and then sent as a null date.
        /// </summary>
        public DateTime? LogoutDateTime { get; set; }
        /// <summary>
        /// A null site id is sent as null, not as an empty string.
        /// </summary>
        public Guid? InSiteUniqueId { get; set; }
        public string InSiteRef { get; set; }
        public string InUnknownSiteType { get; set; }
        public string InAttributes { get; set; }
        public string InLocation { get; set; }
        public short InTripAction { get; set; }
        public Guid? OutSiteUniqueId { get; set; }
        public string OutSiteRef { get; set; }
        public string OutUnknownSiteType { get; set; }
        public string OutAttributes { get; set; }
        public string OutLocation { get; set; }
        public short OutTripAction { get; set; }
        public string WorkCodes { get; set; }
        public long? MatchedScheduleId { get; set; }
        public int ProviderCode { get; set; }
        public int AutoLogoutHours { get; set; }
        public bool IsAutoLoggedOut { get; set; }
        public bool IsAutoLogoutHandled { get; set; }
        public bool IsInSync { get; set; }
        public long RvNo { get; set; }
        public bool Active { get; set; }
        public int EmpId { get; set; }
        public short Status { get; set; }
    }
}
