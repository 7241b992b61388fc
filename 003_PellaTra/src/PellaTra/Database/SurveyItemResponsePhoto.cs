/*
 * Maps one photo taken for a survey answer. ApiLogic reads the file at FullPath when it uploads
 * the photo and links it by RemoteSurveyItemResponseId, so that id and the file must be there by
 * then.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("SurveyItemResponsePhoto")]
    public class SurveyItemResponsePhoto
    {
        [PrimaryKey, AutoIncrement]
        public int SurveyItemResponsePhotoId { get; set; }
        public int SurveyItemResponseId { get; set; }
        public long RemoteSurveyItemResponseId { get; set; }
        public string FullPath { get; set; }
        public long PeopleId { get; set; }
        public DateTime DateTaken { get; set; }
        public bool IsInSync { get; set; }
    }
}
