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
				// Latin-1 maps each byte to one char, so string indexes equal byte offsets and
				// binary stream data round-trips through GetBytes.
				var text = File.ReadAllText(path, System.Text.Encoding.Latin1);
				if (!text.StartsWith("%PDF"))
					return null;
				// page objects kept in compressed object streams (PDF 1.5 and later) count too
				var objects = "";
				foreach (Match stream in Regex.Matches(text, @"/Type\s*/ObjStm\b(?:(?!endobj).)*?stream\r?\n", RegexOptions.Singleline))
					objects += Inflate(text, stream.Index + stream.Length);
				// "(?![a-zA-Z])" keeps "/Type /Pages" tree nodes out of the count, so only leaf
				// pages are counted.
				return new Document { PageCount = Regex.Matches(text + objects, @"/Type\s*/Page(?![a-zA-Z])").Count };
			}
			catch (Exception)
			{
				return null;
			}
		}

		// the text of the Flate-compressed stream data that starts at index; empty when it is not such data
		private static string Inflate(string text, int index)
		{
			// Throws, and so returns empty, when no "endstream" follows the index.
			try
			{
				var data = System.Text.Encoding.Latin1.GetBytes(text.Substring(index, text.IndexOf("endstream", index, StringComparison.Ordinal) - index));
				using (var zlib = new System.IO.Compression.ZLibStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
				using (var reader = new StreamReader(zlib, System.Text.Encoding.Latin1))
					return reader.ReadToEnd();
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Nothing is held open; FromFile reads the whole file up front.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
