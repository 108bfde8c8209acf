/*
 * Holds one form field's parsed attributes: identifiers, label, placeholder, default value, field
 * type and whether it may be left empty.
 */
using System.Collections.Generic;

namespace Cyvetix.Folio.Forms
{
    /// <summary>
    /// Form field: one &lt;field&gt; of a form.
    /// </summary>
    public class FormField
    {
        public string Id { get; set; }

        public string Label { get; set; }

        public string Placeholder { get; set; }

        public string Form { get; set; }

        public string Default { get; set; }

        public bool Optional { get; set; }

        public FormFieldType Type { get; set; }

        public List<string> Values { get; private set; }

        public FormField ()
        {
            // Created here, and the setter is private, so Values is never null even for a field
            // with no choices.
            Values = new List<string> ();
        }
    }
}
