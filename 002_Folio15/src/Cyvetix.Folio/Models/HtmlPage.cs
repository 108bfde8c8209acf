using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
    public class HtmlPage : ModuleItem
    {
        public HtmlPage()
        {
        }

        /// <summary>
        /// The page file itself; relative links resolve against RootPath, not against this path.
        /// </summary>
        public string HtmlPath { get; set; }

        // folder the page's relative links resolve against, ends with "/"
        public string RootPath { get; set; }
    }
}
