/*
 * Holds one scan's schedule, site identity, scan method, requested action, time and a string
 * attribute map. StoreLocationData fills LatLong and adds location entries to that map.
 * GetAttributesAsString then flattens the map into semicolon-separated key=value pairs.
 * SiteUniqueId parses SiteIdentifier only when IsKnownSite is set.
 */
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PellaTra
{
    public class ScanData
    {
        public Int64 ScheduleId { get; set; }
        public bool IsKnownSite { get; set; }
        public bool IsMTE { get; set; }
        public string SiteIdentifier { get; set; }
        public string ScanMethod { get; set; }
        public JavaDictionary<string, string> Attributes { get; set; }
        public string MismatchSiteType { get; set; }
        public string LatLong { get; set; }
        public string SiteName { get; set; }
        public SharedLogic.ActionTypeEnum RequestedAction { get; set; }
        public DateTime ScanDateTime { get; set; }

        protected internal ScanData() : base()
        {
            Attributes = new JavaDictionary<string, string>();
        }

        public Guid SiteUniqueId
        {
            get
            {
                // When IsKnownSite is true, SiteIdentifier must hold a valid Guid string, or the
                // Guid constructor throws.
                if (IsKnownSite)
                {
                    return new Guid(SiteIdentifier);
                }
                return Guid.Empty;
            }
        }

        public void StoreLocationData(Android.Locations.Location Location)
        {
            string myLatLong = null;
            if (Location != null)
            {
                // Location.Time counts milliseconds since 1970-01-01, so adding it to that base
                // gives the fix time.
                var dto = new DateTime(1970, 1, 1).AddMilliseconds(Location.Time);

                // Invariant culture keeps a dot as the decimal separator, so the pair reads like
                // "51.5,-0.12" in any locale.
                myLatLong = Location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + Location.Longitude.ToString(CultureInfo.InvariantCulture);
                // Add throws on an existing key, so this method can run only once per instance.
                Attributes.Add("provider", Location.Provider);
                Attributes.Add("lastfixat", dto.ToString("yyyyMMddHHmmss"));
                Attributes.Add("accuracy", Location.Accuracy.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Without a location, LatLong stays null, but this empty provider entry still
                // makes the attribute map non-empty.
                Attributes.Add("provider", "");
            }
            LatLong = myLatLong;
        }

        public string GetAttributesAsString()
        {
            if (Attributes.Count == 0)
            {
                return null;
            }

            // For example, provider=gps and accuracy=5 build "provider=gps;accuracy=5;".
            var x = Attributes.Aggregate(string.Empty, (string Current, KeyValuePair<string, string> MyAttrib) => Current + MyAttrib.Key + "=" + MyAttrib.Value + ";");

            // Remove drops everything from the last semicolon onward, which strips only the
            // trailing separator.
            return x.Remove(x.LastIndexOf(';'));
        }
    }
}
