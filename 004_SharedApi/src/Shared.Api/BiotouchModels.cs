/*
 * Carries a person-to-site enrolment request and an enrolment record whose data is a string and
 * whose type is a plain int.
 */
namespace Shared.Api
{
    public class BiotouchEnrollmentData
    {
        public long peopleid { get; set; }
        public string siteuniqueid { get; set; }
    }

    public class EnrolmentData
    {
        public string enroluniqueid { get; set; }
        public string externalref { get; set; }
        public int enrolmenttype { get; set; }
        public string enrolmentdata { get; set; }
    }
}
