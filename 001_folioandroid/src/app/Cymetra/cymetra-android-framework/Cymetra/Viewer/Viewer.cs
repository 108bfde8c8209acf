using System;
using System.Collections.Generic;
using System.IO;
using Cymetra.Assets;

namespace Cymetra.Viewer
{
	public enum PageImageType
	{
		Src,
		Full,
		Prog,
		Tile
	}

	/// <summary>
	/// A paged document for the viewer: its pages, groups and options, and the PDF its pages come from, if any.
	/// </summary>
	public class Collection : IDisposable
	{
		public Collection(string id)
		{
			Id = id;
			Options = new Dictionary<string, string>();
			Pages = new List<Page>();
			Groups = new List<Group>();
		}

		public string Id { get; private set; }
		public string Title { get; set; }
		public string Path { get; set; }
		public Dictionary<string, string> Options { get; private set; }
		public Cymetra.Services.Pdf.Document PDFDocumentHelper { get; set; }
		public List<Page> Pages { get; private set; }
		public List<Group> Groups { get; private set; }

		public string Thumb
		{
			get { return Pages.Count > 0 ? Pages[0].GetImagePath(PageImageType.Tile) : null; }
		}

		public string GetOption(string key, string defaultValue)
		{
			string value;
			return Options.TryGetValue(key, out value) ? value : defaultValue;
		}

		public void Dispose()
		{
			if (PDFDocumentHelper != null)
				PDFDocumentHelper.Dispose();
			PDFDocumentHelper = null;
		}
	}

	/// <summary>
	/// One page of a collection: where its source image is and where its full and thumbnail images go.
	/// </summary>
	public class Page
	{
		private readonly Collection _collection;
		private string _source, _full, _prog;

		public Page(string id, Collection collection)
		{
			Id = id;
			_collection = collection;
			Assets = new List<Asset>();
		}

		public string Id { get; private set; }
		public string Title { get; set; }
		public PageContentType Type { get; set; }
		public string Definition { get; set; }
		public object Data { get; set; }
		public List<Asset> Assets { get; private set; }
		public bool UseProgressiveLoading { get; set; }
		public int EditorWidth { get; set; }

		public void SetSourceImagePathComponents(string source, string fullImagePath, string progressiveImagePath)
		{
			_source = source;
			_full = fullImagePath;
			_prog = progressiveImagePath;
		}

		public string GetImagePath(PageImageType type)
		{
			switch (type)
			{
				case PageImageType.Src:
					return _source;
				case PageImageType.Prog:
				case PageImageType.Tile:
					return _prog;
				default:
					return _full;
			}
		}

		/// <summary>
		/// Makes the page's full and thumbnail images from its source image where they are missing.
		/// </summary>
		public void ProcessImages()
		{
			if (File.Exists(_source) && !string.IsNullOrEmpty(_full) && _full != _source && !File.Exists(_full))
				File.Copy(_source, _full);
			if (File.Exists(_full) && !string.IsNullOrEmpty(_prog) && _prog != _full && !File.Exists(_prog))
				File.Copy(_full, _prog);
		}
	}

	public class Section
	{
		private readonly string _id;

		public Section(string id)
		{
			_id = id;
		}
		public string Title { get; set; }
	}

	public class Group
	{
		public Group()
		{
			Pages = new List<Page>();
		}

		public string Section { get; set; }
		public string Title { get; set; }
		public string Thumbnail { get; set; }
		public List<Page> Pages { get; private set; }
	}
}
