/*
 * Control kinds numbered from 0 (Text) to 3 (ListWithValue).
 */
using System.Collections.Generic;

namespace PellaTra
{
    enum ExtraDataControlTypeEnum
    {
        Text = 0,
        Number,
        List,
        ListWithValue
    }
}
