/*
 * Merges an ExcursionData into the local Excursion table by RemoteId, creating a blank row when
 * none matches and then overwriting every mapped field unconditionally, unlike the status-guarded
 * expense merge.
 */
using System;
using System.Linq;
using PellaTra.Db;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static Excursion InsertExcursion(ExcursionData myItem)
        {
            var excursion = Helper.Connection.Table<Excursion>().FirstOrDefault(p => p.RemoteId == myItem.id);

            if (excursion == null)
            {
                excursion = new Excursion();
                Helper.Connection.Insert(excursion);
            }

            excursion.EmpId = myItem.empId;
            excursion.IsActive = myItem.isActive;
            excursion.StartCityId = myItem.startCityId;
            excursion.StartDate = myItem.startDate;
            excursion.StartKm = myItem.startKm;

            excursion.EndCityId = myItem.endCityId;
            excursion.EndDate = myItem.endDate;
            excursion.EndKm = myItem.endKm;
            excursion.Status = myItem.status;
            excursion.RemoteId = myItem.id;

            // With no status check, incoming data always replaces the stored values, and
            // LastUpdate records the local UTC time of this merge.
            excursion.LastUpdate = DateTime.UtcNow;

            Helper.Connection.Update(excursion);

            return excursion;
        }
    }
}
