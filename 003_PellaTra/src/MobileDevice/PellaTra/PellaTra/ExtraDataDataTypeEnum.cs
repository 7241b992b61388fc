/*
 * Data kinds numbered from 0 (Number) to 2 (DecimalNumber).
 */
namespace PellaTra
{
    enum ExtraDataDataTypeEnum
    {
        Number = 0,
        Text,
        DecimalNumber
    }
}
