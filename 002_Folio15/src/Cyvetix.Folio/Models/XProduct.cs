/*
 * Product module item holding a group, image path, recycled content text, and lists of sizes and
 * thicknesses.
 */
using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
	public class XProduct : ModuleItem
	{
        public XProduct()
            : base()
        {
        }

        public string Group { get; set; }
        public string ImagePath { get; set; }
        public string RecycledContent { get; set; }
        /// <summary>
        /// Both lists start null; the constructor does not create them.
        /// </summary>
        public List<string> Sizes { get; set; }
        public List<ProductThickness> Thicknesses { get; set; }
	}
}
