/*
 * Gathers small location and app helpers: the last cached GPS fix, great-circle distance, a
 * nearby-sites limit, the current employee id, and two plain pair holders.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;

namespace PellaTra.Logic
{
    public enum UnitOfLength
    {
        Kilometers
    }

    public static class LocationLogic
    {
        /// <summary>
        /// Requests no new fix and returns an already completed task. It holds null when no GPS fix
        /// is cached or the location service is unavailable.
        /// </summary>
        public static Task<Location> CachedLocation()
        {
            var manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            return Task.FromResult(manager?.GetLastKnownLocation(LocationManager.GpsProvider));
        }
    }

    public static class GeoLogic
    {
        /// <summary>
        /// Uses the haversine formula on a sphere of radius 6371 km, so the result is in
        /// kilometres. For example, two points one degree of latitude apart on the same meridian
        /// give 6371 × π / 180 ≈ 111.19 km.
        /// </summary>
        public static double CoordinateDistance(double latitude1, double longitude1, double latitude2, double longitude2, UnitOfLength unit)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            // a is the squared half-chord between the points; Atan2 turns it into the central
            // angle in radians.
            var a = Math.Pow(Math.Sin(Rad(latitude2 - latitude1) / 2), 2) + Math.Cos(Rad(latitude1)) * Math.Cos(Rad(latitude2)) * Math.Pow(Math.Sin(Rad(longitude2 - longitude1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public static class SettingLogic
    {
        public const int MAX_NEARBY_SITES = 10;
    }

    public static class AuthorisationLogic
    {
        /// <summary>
        /// Gives 0 when no employee is set on the application.
        /// </summary>
        public static long EmployeeId => AlleriaApplication.Employee?.EmployeeId ?? 0;
    }

    public static class CommunicationLogic
    {
        public static T Get<T>(string path, bool silent)
        {
            return default;
        }
    }

    public enum EnumOption
    {
        No,
        Yes
    }

    public class JoinedPair<T1, T2>
    {
        public T1 e1;
        public T2 e2;

        public JoinedPair(T1 item1, T2 item2)
        {
            e1 = item1;
            e2 = item2;
        }
    }

    public class ItemPair<T1, T2>
    {
        public T1 e1;
        public T2 e2;

        public ItemPair(T1 item1, T2 item2)
        {
            e1 = item1;
            e2 = item2;
        }
    }
}
