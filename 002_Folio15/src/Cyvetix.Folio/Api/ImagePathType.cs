/*
 * Lists five image path kinds; Thumbnail is zero, so it is the default.
 */
namespace Cyvetix.Folio.Api
{
    public enum ImagePathType
    {
        Thumbnail,
        Full,
        Progressive,
        Slide,
        Source
    }
}
