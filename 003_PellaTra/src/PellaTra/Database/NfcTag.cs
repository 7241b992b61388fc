/*
 * Maps the NfcTag table for sqlite-net, linking a TagId string to a site Guid.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("NfcTag")]
    public class NfcTag
    {
        [PrimaryKey, AutoIncrement]
        public int NfcTagId { get; set; }
        public Guid SiteUniqueId { get; set; }
        public string TagId { get; set; }
        public bool IsInSync { get; set; }
    }
}
