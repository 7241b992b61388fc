/*
 * Maps one extra-data definition, keyed by a TimeXDefId the caller sets from the server's record.
 * ParsingHelper.ToDb(TimeXDefData) finds a definition by matching the downloaded id against this
 * key. The ShowOn* flags are stored as separate booleans.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("TimeXDef")]
    public class TimeXDef
    {
        [PrimaryKey]
        public long TimeXDefId { get; set; }
        public string DataLabel { get; set; }
        public string DataPrompt { get; set; }
        public int DataOrder { get; set; }
        public int DataType { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool ListPromptForValue { get; set; }
        public string ListPromptText { get; set; }
        /// <summary>
        /// Both guids are nullable and store NULL when not set.
        /// </summary>
        public Guid? PeopleUniqueId { get; set; }
        public Guid? SiteUniqueId { get; set; }
        public bool ShowOnLogIn { get; set; }
        public bool ShowOnLogOut { get; set; }
        public bool ShowOnExcursion { get; set; }
        public long RvNo { get; set; }
        public int ModuleId { get; set; }
        public int ProjektId { get; set; }
        public int RelationId { get; set; }
        public string TypeCode { get; set; }
    }
}
