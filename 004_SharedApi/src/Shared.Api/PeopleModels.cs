/*
 * Defines a person's credential rows, the main person record and a smaller trip copy of contact
 * details; the contact fields repeat in PeopleData and PeopleTripData as separate properties with
 * no link between them.
 */
namespace Shared.Api
{
    public class PeopleCredentialData
    {
        public long id { get; set; }
        public long peopleid { get; set; }
        public int credentialtype { get; set; }
        /// <summary>
        /// credentialtype is a plain int and credentialdata an uninterpreted string; no enum here
        /// limits the type.
        /// </summary>
        public string credentialdata { get; set; }
        public string uniqueid { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
    }

    public class PeopleData
    {
        public long id { get; set; }
        public string peopleuniqueid { get; set; }
        public string peoplename { get; set; }
        /// <summary>
        /// pinno is an int, so a PIN typed with leading zeros such as 0042 is held as 42.
        /// </summary>
        public int pinno { get; set; }
        /// <summary>
        /// autologouthours is a short here but an int on TimeData, so copying from TimeData into
        /// this field needs an explicit cast.
        /// </summary>
        public short autologouthours { get; set; }
        public long rvno { get; set; }
        public bool isadmin { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public bool isbiotouchenroller { get; set; }
        public bool issiteadmin { get; set; }
        public string branchuniqueid { get; set; }
        public string manageruniqueid { get; set; }
        public string regionuniqueid { get; set; }
        /// <summary>
        /// rvnoextra is a second long beside rvno; the two are set independently.
        /// </summary>
        public long rvnoextra { get; set; }
        public string cellphone { get; set; }
        public string firstname { get; set; }
        public string homephone { get; set; }
        public string initial { get; set; }
        public string lastname { get; set; }
        public string workemail { get; set; }
    }

    public class PeopleTripData
    {
        public long peopleid { get; set; }
        public bool active { get; set; }
        public long rvno { get; set; }
        public string cellphone { get; set; }
        public string firstname { get; set; }
        public string homephone { get; set; }
        public string initial { get; set; }
        public string lastname { get; set; }
        public string workemail { get; set; }
    }
}
