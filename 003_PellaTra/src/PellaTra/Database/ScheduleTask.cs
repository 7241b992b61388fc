/*
 * Maps the ScheduleTask table for sqlite-net; each task row holds a ScheduleId value and a
 * description.
 */
using SQLite;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("ScheduleTask")]
    public class ScheduleTask
    {
        [PrimaryKey]
        public long ScheduleTaskId { get; set; }
        public long ScheduleId { get; set; }
        public string Description { get; set; }
        public long RvNo { get; set; }
    }
}
