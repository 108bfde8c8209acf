using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Cymetra.Services.Pdf
{
	/// <summary>
	/// An opened PDF file.
	/// </summary>
	public class Document : IDisposable
	{
		private Document()
		{
		}

		public int PageCount { get; private set; }

		/// <summary>
		/// Opens the PDF at path; null when it is not a PDF.
		/// </summary>
		public static Document FromFile(string path)
		{
			try
			{
				var text = File.ReadAllText(path, System.Text.Encoding.Latin1);
				if (!text.StartsWith("%PDF"))
					return null;
				return new Document { PageCount = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count };
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Dispose()
		{
		}
	}
}
