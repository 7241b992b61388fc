namespace Shared.Api
{
    public class ExcursionData
    {
        public long id { get; set; }
        public long transactionid { get; set; }
        public string startdatetime { get; set; }
        public string enddatetime { get; set; }
        public long rvno { get; set; }
        public bool isdeleted { get; set; }
    }
}
