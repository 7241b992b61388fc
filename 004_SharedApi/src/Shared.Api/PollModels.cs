/*
 * Reports which data categories are available through a bit-flag enum.
 */
using System;

namespace Shared.Api
{
    public class PollData
    {
        [Flags]
        public enum AvailableDataFlags
        {
            /// <summary>
            /// None is 1, not 0, and is also the property default, so a fresh PollData holds 1;
            /// None | People | Site gives 1 + 8 + 256 = 265.
            /// </summary>
            None            = 1,
            PhoneSetting   = 2,
            CompanySetting = 4,
            People = 8,
            TimeXDef = 16,
            ExpenseType = 32,
            Time = 64,
            PeopleTrip = 128,
            Site = 256,
            Schedule = 512,
            Expense = 1024,
            PeopleCredential = 2048

        }

        public AvailableDataFlags availabledata { get; set; } = AvailableDataFlags.None;
    }
}
