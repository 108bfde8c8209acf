/*
 * Product thickness entry: a name and a Hilite flag.
 */
namespace Cyvetix.Folio.Models
{
	public class ProductThickness
	{
        public string Name { get; set; }
        public bool Hilite { get; set; }
	}
}
