/*
 * Exposes, read-only, the Section an implementing controller works on.
 */
namespace Cyvetix.Folio.Api
{
    public interface ISectionController
    {
        Section Section { get; }
    }
}
