using System.Collections.Generic;

using Cyvetix.Folio.Forms;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Forms settings: the forms of a &lt;forms startup="..."&gt; element.
    /// </summary>
    public class FormsSettings
    {
        public string StartupId { get; set; }

        public List<FormSettings> Forms { get; private set; }

        public FormsSettings ()
        {
            // Empty rather than null, so a forms element without a startup attribute still gives a
            // usable value.
            StartupId = "";
            // The list is created once; callers fill it, since the setter is private.
            Forms = new List<FormSettings> ();
        }
    }

    /// <summary>
    /// Form settings: one &lt;form id="..."&gt; and its fields.
    /// </summary>
    public class FormSettings
    {
        public string Id { get; set; }

        public List<FormField> Fields { get; private set; }

        public FormSettings ()
        {
            Id = "";
            Fields = new List<FormField> ();
        }
    }
}
