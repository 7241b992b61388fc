namespace Shared.Api
{
    public class ExpenseData
    {
        public long id { get; set; }
        public long peopleid { get; set; }
        public int expensetypeid { get; set; }
        public string datetime { get; set; }
        public decimal value { get; set; }
        public string notes { get; set; }
        public long? siteid { get; set; }
        public short status { get; set; }
        public string statusdatetime { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
    }

    public class ExpenseTypeData
    {
        public int id { get; set; }
        public string description { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
    }
}
