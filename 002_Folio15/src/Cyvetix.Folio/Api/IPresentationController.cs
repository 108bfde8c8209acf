/*
 * Declares what a controller offers for one presentation: reading it, its clipping availability
 * and current module view, and actions to pin, insert or edit slides, edit items, edit, copy,
 * delete, share and send it.
 */
namespace Cyvetix.Folio.Api
{
    public interface IPresentationController
    {
        Cyvetix.Folio.Models.Presentation Presentation { get; }

        bool IsClippingAvailable { get; }

        ModuleViewController CurrentModuleViewController { get; }

        void PinPresentation(bool b);

        void InsertPresentationSlide();

        void EditPresentationSlide();

        void EditPresentationItems();

        void EditPresentation();

        void CopyPresentation();

        void DeletePresentation();

        void SharePresentation();

        void SendPresentation();
    }
}
