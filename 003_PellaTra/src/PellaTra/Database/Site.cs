/*
 * Maps the Site table for sqlite-net: one site keyed by a caller-assigned SiteId and a
 * SiteUniqueId Guid, with address, coordinate and radius columns.
 */
using SQLite;
using System;

namespace PellaTra.Db
{
    [Preserve(AllMembers = true)]
    [Table("Site")]
    public class Site
    {
        [PrimaryKey]
        public long SiteId { get; set; }
        public Guid SiteUniqueId { get; set; }
        public string ReferenceNo { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable and kept apart from the non-null SiteLatitude and
        /// SiteLongitude columns, so one pair can be missing while the other reads 0.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string SiteName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string ClientConditions { get; set; }
        public string IdNumber { get; set; }
        public long RvNo { get; set; }
        public string ContactNumber { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// sqlite-net stores enum properties as integers unless they are marked to be stored as
        /// text.
        /// </summary>
        public GpsStatus GpsStatus { get; set; }
        public string Name { get; set; }
        public int Radius { get; set; }
        public long RemoteGid { get; set; }
        public string SiteCode { get; set; }
        public double SiteLatitude { get; set; }
        public double SiteLongitude { get; set; }
        public string Zip { get; set; }
    }
}
