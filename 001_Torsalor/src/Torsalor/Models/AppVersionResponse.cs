/*
 * Carries the application's name, version, build, release date and a URL, all as strings.
 */
namespace Torsalor.Models
{
    public class AppVersionResponse
    {
        public string appname { get; set; }
        public string release_date { get; set; }
        public string version { get; set; }
        public string url { get; set; }
        public string build { get; set; }
    }
}
