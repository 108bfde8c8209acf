/*
 * An HTML module item holding a title and a list of string items.
 */
using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
	public class HtmlModule : ModuleItem
    {
        public string Title { get; set; }
        public List<string> Items { get; set; }

        public HtmlModule() : base()
        {
        }
    }
}
