using SQLite;
using System.Collections.Generic;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Audit")]
    public class Audit
    {
        [PrimaryKey]
        public int AuditId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public long SiteId { get; set; }
        public long RvNo { get; set; }
    }

    public class AuditComparer : IEqualityComparer<Audit>
    {
        public bool Equals(Audit x, Audit y)
        {
            if (x.AuditId == y.AuditId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(Audit obj)
        {
            return obj.AuditId.GetHashCode();
        }
    }
}
