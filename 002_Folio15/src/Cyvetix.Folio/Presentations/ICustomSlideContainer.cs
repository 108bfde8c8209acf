/*
 * Takes a CustomSlide either to insert into the container or to update there.
 */
namespace Cyvetix.Folio.Presentations
{
    public interface ICustomSlideContainer
    {
        void InsertItem(Cyvetix.Folio.Models.CustomSlide slide);

        void UpdateItem(Cyvetix.Folio.Models.CustomSlide slide);
    }
}
