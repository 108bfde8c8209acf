/*
 * Selects which image size a URL refers to; default value is None.
 */
namespace Norralor.Models
{
    public enum ImageUrlType
    {
        None        = 0,
        Thumbnail   = 1,
        Full        = 2
    }
}
