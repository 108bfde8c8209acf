/*
 * Marks a presentation's special kind; None is zero, so an unset value reads as None.
 */
namespace Cyvetix.Folio.Models
{
    public enum PresentationSpecialType
    {
        None,
        SessionFavorites,
        SessionIntro,
        SessionOther
    }
}
