/*
 * Upserts settings, employees and sites received as API data objects into the local SQLite tables
 * reached through Helper.Connection. Each Save method looks up the one row matching the incoming
 * identifier, copies the API fields onto it and calls Update, or else builds a new entity and
 * calls Insert. All of them return the entity they wrote, which is never null even though the
 * return types are nullable. New sites start with their GPS status marked as not fetched, so
 * QueryGpsStatus can later pick them out for processing.
 */
using System.Collections.Generic;
using System.Linq;
using Java.Lang;
using Newtonsoft.Json;
using Shared.Api;
using SQLite;
using System.Reflection.Emit;
using PellaTra.Db;
using PellaTra.ListAdapters;



namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        /// <summary>
        /// Matches on the setting key alone, so saving the same key twice replaces its value rather
        /// than adding a second row.
        /// </summary>
        public static CompanySetting? SaveCompanySetting(CompanySettingData myItem)
        {
            // If several rows share the key, FirstOrDefault returns only the first, and only that
            // row is changed.
            var returnValue = Helper.Connection.Table<CompanySetting>().FirstOrDefault(p => p.Key == myItem.key);

            if (returnValue != null)
            {
                returnValue.Key = myItem.key;
                returnValue.Value = myItem.value;

                Helper.Connection.Update(returnValue);
            }
            else
            {
                returnValue = new CompanySetting
                {
                    Key = myItem.key,
                    Value = myItem.value
                };

                Helper.Connection.Insert(returnValue);

            }

            return returnValue;
        }

        /// <summary>
        /// Keeps the same upsert pattern as SaveCompanySetting, but writes to the PhoneSetting
        /// table.
        /// </summary>
        public static PhoneSetting? SavePhoneSetting(PhoneSettingData myItem)
        {
            var returnValue = Helper.Connection.Table<PhoneSetting>().FirstOrDefault(p => p.Key == myItem.key);

            if (returnValue != null)
            {
                returnValue.Key = myItem.key;
                returnValue.Value = myItem.value;

                Helper.Connection.Update(returnValue);
            }
            else
            {
                returnValue = new PhoneSetting
                {
                    Key = myItem.key,
                    Value = myItem.value
                };

                Helper.Connection.Insert(returnValue);

            }

            return returnValue;
        }

        /// <summary>
        /// Upserts an employee from a people record, using its id as the EmployeeId. The initial
        /// goes into MiddleName, the cell phone into Phone1, the home phone into Phone2 and the
        /// work email into Email.
        /// </summary>
        public static Employee? SaveEmployee(PeopleData myItem)
        {
            var returnValue = Helper.Connection.Table<Employee>().FirstOrDefault(p => p.EmployeeId == myItem.id);

            if (returnValue != null)
            {
                returnValue.EmployeeId = myItem.id;
                returnValue.FirstName = myItem.firstname;
                returnValue.MiddleName = myItem.initial;
                returnValue.LastName = myItem.lastname;
                returnValue.Phone1 = myItem.cellphone;
                returnValue.Phone2 = myItem.homephone;
                returnValue.Email = myItem.workemail;

                Helper.Connection.Update(returnValue);
            }
            else
            {
                returnValue = new Employee
                {
                    EmployeeId = myItem.id,
                    FirstName = myItem.firstname,
                    MiddleName = myItem.initial,
                    LastName = myItem.lastname,
                    Phone1 = myItem.cellphone,
                    Phone2 = myItem.homephone,
                    Email = myItem.workemail
                };

                Helper.Connection.Insert(returnValue);

            }

            return returnValue;
        }

        /// <summary>
        /// Writes to the same Employee table as the PeopleData overload, keyed by peopleid and with
        /// the same field mapping. A trip record therefore overwrites that employee's stored name
        /// and contact details.
        /// </summary>
        public static Employee? SaveEmployee(PeopleTripData myItem)
        {
            var returnValue = Helper.Connection.Table<Employee>().FirstOrDefault(p => p.EmployeeId == myItem.peopleid);

            if (returnValue != null)
            {
                returnValue.EmployeeId = myItem.peopleid;
                returnValue.FirstName = myItem.firstname;
                returnValue.MiddleName = myItem.initial;
                returnValue.LastName = myItem.lastname;
                returnValue.Phone1 = myItem.cellphone;
                returnValue.Phone2 = myItem.homephone;
                returnValue.Email = myItem.workemail;

                Helper.Connection.Update(returnValue);
            }
            else
            {
                returnValue = new Employee
                {
                    EmployeeId = myItem.peopleid,
                    FirstName = myItem.firstname,
                    MiddleName = myItem.initial,
                    LastName = myItem.lastname,
                    Phone1 = myItem.cellphone,
                    Phone2 = myItem.homephone,
                    Email = myItem.workemail
                };

                Helper.Connection.Insert(returnValue);

            }

            return returnValue;
        }

        /// <summary>
        /// Upserts a site by SiteId, copying its address fields and check-in radius.
        /// </summary>
        public static Site? SaveSite(SiteData myItem)
        {
            var returnValue = Helper.Connection.Table<Site>().FirstOrDefault(p => p.SiteId == myItem.id);

            if (returnValue != null)
            {
                returnValue.SiteId = myItem.id;
                returnValue.SiteCode = myItem.sitecode;
                returnValue.Name = myItem.name;
                returnValue.Address = myItem.address;
                returnValue.Address2 = myItem.address2;
                returnValue.City = myItem.city;
                returnValue.State = myItem.state;
                returnValue.Zip = myItem.zipcode;
                // If checkinradius has a fractional part, the int cast drops it, so 150.9 is
                // stored as 150.
                returnValue.Radius = (int)myItem.checkinradius;

                // GpsStatus is not touched on update, so an existing site keeps whatever status it
                // already had.
                Helper.Connection.Update(returnValue);
            }
            else
            {
                returnValue = new Site
                {
                    SiteId = myItem.id,
                    SiteCode = myItem.sitecode,
                    Name = myItem.name,
                    Address = myItem.address,
                    Address2 = myItem.address2,
                    City = myItem.city,
                    State = myItem.state,
                    Zip = myItem.zipcode,
                    Radius = (int)myItem.checkinradius
                };
                // Only newly inserted sites get NOT_FETCHED, which places them in the result of
                // QueryGpsStatus(GpsStatus.NOT_FETCHED).
                returnValue.GpsStatus = GpsStatus.NOT_FETCHED;

                Helper.Connection.Insert(returnValue);

            }

            return returnValue;
        }

        /// <summary>
        /// Returns every site whose stored GpsStatus equals the given status, or an empty list if
        /// none match.
        /// </summary>
        public static List<Site> QueryGpsStatus(GpsStatus status)
        {
            var query = Helper.Connection.Table<Site>().Where(v => v.GpsStatus == status);
            // ToList runs the query right away, so the caller receives a list of the sites that
            // matched at the time of the call.
            return query.ToList();
        }
    }
}
