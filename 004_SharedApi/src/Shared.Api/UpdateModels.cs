/*
 * Describes an application's current version, package name, installer name and installer URL as
 * plain strings.
 */
namespace Shared.Api
{
    public class ApplicationData
    {
        public int id { get; set; }
        public string appname { get; set; }

        public string currentversion { get; set; }
        public string packagename { get; set; }
        public string installername { get; set; }
        public string installerurl { get; set; }
    }
}
