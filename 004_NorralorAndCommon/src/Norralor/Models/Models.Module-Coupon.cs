/*
 * A coupon module item that adds only an image reference string.
 */
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    public class Coupon : ModuleItem
    {
        public string Image { get; set; }

        public Coupon() : base()
        { }
    }
}
