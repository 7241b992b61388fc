/*
 * Replaces a null GroupName or ItemText on an AuditItem with an empty string, and ignores a null
 * item.
 */
using PellaTra.Db;

namespace PellaTra.Helpers
{
    public static class AuditItemHelper
    {
        public static void SanitizeAuditItem(AuditItem item)
        {
            if (item == null) return;
            item.GroupName ??= string.Empty;
            item.ItemText ??= string.Empty;
        }
    }
}
