using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cymetra.UI;

namespace Cymetra.Assets
{
	public enum PageContentType
	{
		PDF,
		Image,
		Picture,
		DocumentImage
	}

	/// <summary>
	/// What an asset holds: its type ("audio", "video", "link", ...) and its named elements ("ref", ...).
	/// </summary>
	public class AssetContent
	{
		public AssetContent(string type)
		{
			Type = type;
			Elements = new Dictionary<string, string>();
		}

		public string Type { get; private set; }
		public IDictionary<string, string> Elements { get; private set; }

		public string GetElement(string name, string defaultValue)
		{
			string value;
			return Elements.TryGetValue(name, out value) ? value : defaultValue;
		}
	}

	/// <summary>
	/// An interactive asset of a package (hotspot or button payload); element values may name files in its folder.
	/// </summary>
	public class Asset
	{
		public Asset(string id, string type, string path)
		{
			Id = id;
			Path = path;
			Content = new AssetContent(type);
		}

		public string Id { get; private set; }
		public string Path { get; private set; }
		public AssetContent Content { get; private set; }

		/// <summary>
		/// The full paths of the files the asset's elements name.
		/// </summary>
		public IEnumerable<string> GetFileReferences()
		{
			return Content.Elements.Values
				.Where(v => !string.IsNullOrEmpty(v) && !v.Contains("://") && File.Exists(System.IO.Path.Combine(Path ?? "", v)))
				.Select(v => System.IO.Path.Combine(Path ?? "", v));
		}

		/// <summary>
		/// The asset as an &lt;asset&gt; element with id `key`, its file references moved into `folder`.
		/// </summary>
		public string ToString(string key, string folder)
		{
			var files = GetFileReferences().ToList();
			var node = new XElement("asset", new XAttribute("id", key), new XAttribute("type", Content.Type ?? ""));
			foreach (var element in Content.Elements)
			{
				var value = element.Value;
				if (files.Contains(System.IO.Path.Combine(Path ?? "", value ?? "")))
					value = folder + "/" + System.IO.Path.GetFileName(value);
				node.Add(new XElement(element.Key, value));
			}
			return node.ToString();
		}
	}

	public interface IAssetPage
	{
		string Id { get; }
		string ContentPath { get; }
		string ContentFile { get; }
		PageContentType ContentType { get; }
		Size ContentSize { get; }
		float ViewPortScale { get; }
	}

	public interface IAssetPageProvider
	{
		void JumpToPage(string pageId);
		object Element { get; }
		IAssetPage CurrentPage { get; }
	}

	/// <summary>
	/// What an asset action gave.
	/// </summary>
	public class AssetResult
	{
		public AssetResult(bool success, string message)
		{
			Success = success;
			Message = message;
		}

		public bool Success { get; private set; }
		public string Message { get; private set; }

		public bool HasMessage
		{
			get { return !string.IsNullOrEmpty(Message); }
		}
	}
}
