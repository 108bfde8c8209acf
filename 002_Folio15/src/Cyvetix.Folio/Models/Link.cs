/*
 * Module item for a link with a title and URL; adds no behaviour.
 */
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
	public class Link : ModuleItem
	{
        public Link()
            : base()
        {
        }

        public string Title { get; set; }

        public string Url { get; set; }
	}
}
