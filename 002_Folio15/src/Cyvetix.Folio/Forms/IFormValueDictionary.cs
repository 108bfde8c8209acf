/*
 * Returns the string value of a form field, looked up by its id.
 */
namespace Cyvetix.Folio.Forms
{
    public interface IFormValueDictionary
    {
        string GetValue(string id);
    }
}
