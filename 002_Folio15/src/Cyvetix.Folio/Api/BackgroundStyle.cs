/*
 * Names three background styles; Normal is zero, so it is the default.
 */
namespace Cyvetix.Folio.Api
{
    public enum BackgroundStyle
    {
        Normal,
        Floating,
        Shifting
    }
}
