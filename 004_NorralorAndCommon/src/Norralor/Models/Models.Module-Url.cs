/*
 * A module item holding a URL and a browser type string.
 */
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    public class UrlModule : ModuleItem
    {
        public string Url { get; set; }
        public string BrowserType { get; set; }

        public UrlModule() : base()
        {
        }
    }
}
