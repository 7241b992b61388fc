/*
 * Bit flags choosing which kinds of data a sync covers; members combine with bitwise OR.
 */
using System;

namespace PellaTra.Tasks
{
    //
    // Subflags for sync control
    //
    [Flags]
    public enum DataSyncFlags
    {
        /// <summary>
        /// Each member owns one bit, so Transactions | Messages gives 17.
        /// </summary>
        Transactions     = 0x00000001,  // 1
        Schedules        = 0x00000002,  // 2
        ScheduleAcks     = 0x00000004,  // 4
        EmployeeTrips    = 0x00000008,  // 8
        Messages         = 0x00000010,  // 16
        NfcTags          = 0x00000020,  // 32
        Expenses         = 0x00000040,  // 64
        Excursions       = 0x00000080,  // 128
        ExtraData        = 0x00000100,  // 256
        Surveys          = 0x00000200,  // 512
        DownloadCommands = 0x00000400,  // 1024
        UploadCommands   = 0x00000800,  // 2048
        EverythingElse   = 0x00001000,  // 4096
        Audits           = 0x00002000,  // 8192
        /// <summary>
        /// As a 32-bit int, -1 sets every bit, including bits no member names.
        /// </summary>
        All              = -1           // Every flag set
    }
}
