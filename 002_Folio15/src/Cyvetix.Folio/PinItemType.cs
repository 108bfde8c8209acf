/*
 * Pairs one or all items with a slides or gallery target, giving four pin choices.
 */
namespace Cyvetix.Folio
{
    public enum PinItemType
    {
        OneToSlides,
        AllToSlides,
        OneToGallery,
        AllToGallery
    }
}
