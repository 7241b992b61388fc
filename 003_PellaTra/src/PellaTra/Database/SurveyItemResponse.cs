/*
 * Maps one survey answer held on the phone. Its local key comes from SQLite, while RemoteId holds
 * a separate long id. ApiLogic.AddSurveyItemResponse uploads only SurveyItemId, PeopleId and
 * SiteId, sends Response as the score, and takes the transaction id from a Time passed alongside;
 * the other columns stay local.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveyItemResponse")]
    public class SurveyItemResponse
    {
        /// <summary>
        /// Assigned by SQLite on insert and stays 0 until then; SurveyItemResponsePhoto stores this
        /// value as an int.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int SurveyItemResponseId { get; set; }
        public long RemoteId { get; set; }
        public long SurveyItemId { get; set; }
        public int TimeId { get; set; }
        public long SiteId { get; set; }
        public long PeopleId { get; set; }
        /// <summary>
        /// Sent to the server in the score field.
        /// </summary>
        public string Response { get; set; }
        public bool IsInSync { get; set; }
        public int BatteryLevel { get; set; }
        public string Email { get; set; }
        public int EmpId { get; set; }
        public string ImageList { get; set; }
        public bool IsActive { get; set; }
        public string KalenderId { get; set; }
        public DateTime LastUpdate { get; set; }
        public int LastUpdateEmp { get; set; }
        public double Lat { get; set; }
        public int LocType { get; set; }
        public bool Locked { get; set; }
        public double Long { get; set; }
        public int ModuleIds { get; set; }
        public bool Paused { get; set; }
        public bool Result { get; set; }
        public int Status { get; set; }
        public long SurveyId { get; set; }
        public string SurveyItemAnswer { get; set; }
        public string SurveyItemPathUID { get; set; }
        public bool Sync { get; set; }
    }
}
