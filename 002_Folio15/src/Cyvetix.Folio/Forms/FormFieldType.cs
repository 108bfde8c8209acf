/*
 * Lists eleven form field kinds; String is zero, so it is the default.
 */
namespace Cyvetix.Folio.Forms
{
    public enum FormFieldType
    {
        String,
        CapitalString,
        Email,
        Emails,
        Number,
        Phone,
        Password,
        Heading,
        Form,
        List,
        Memo
    }
}
