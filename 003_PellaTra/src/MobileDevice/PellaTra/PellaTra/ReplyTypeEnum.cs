/*
 * Reply types stored as a short; Admin, value 1, is the only one.
 */
namespace PellaTra
{
    enum ReplyTypeEnum : short
    {
        Admin = 1
    }
}
