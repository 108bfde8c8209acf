/*
 * A simple module item holding a title and body text.
 */
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    public class ListItem : ModuleItem
    {
        public string Title { get; set; }
        public string Body { get; set; }

        public ListItem() : base()
        {
        }
    }
}
