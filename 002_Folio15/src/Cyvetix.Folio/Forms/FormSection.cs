using System.Collections.Generic;

namespace Cyvetix.Folio.Forms
{
	/// <summary>
	/// A captioned group of FormField elements within a form.
	/// </summary>
	public class FormSection
	{
		#region Public Properties...

		// These are the items being display in this section...
		public List<FormField> Elements { get; private set; }

		// Caption of this section...
		public string Caption { get; set; }
		#endregion


		public FormSection(string caption)
		{
		}
	}
}
