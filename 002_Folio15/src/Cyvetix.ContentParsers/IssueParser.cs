/*
 * Builds a viewer Collection from an issue element: its title, its options copied as strings, its
 * assets through AssetsParser, then one Page per page element. Each page gets an id, title, number
 * and type, image paths resolved against the images and thumbnails folders, and its referenced
 * assets. AssetsParser writes to this parser's Diagnostics, so warnings from both land in one
 * list, closed by a page-count message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cymetra.Assets;
using Cymetra.Viewer;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Reads an &lt;issue id&gt; (title, options, pages with their image refs and assets) into a viewer collection.
	/// Image refs are relative to the options imagesDir (pages) and thumbsDir (thumbnails) of the issue.
	/// </summary>
	public class IssueParser : Parserbase
	{
		public IssueParser()
		{
		}

		public IssueParser(Diagnostics diagnostics) : base(diagnostics)
		{
		}

		public Collection ParseIssue(string issueId, string basePath, XElement issueNode)
		{
			TrackParsingBegin(string.Format("Issue {0}", issueId));

			Collection collection = new Collection(issueId);
			collection.Title = LoadChildValue(issueNode, "title", false, "");
			collection.Path = basePath;

			OptionsList options = new OptionsList();
			LoadOptions(issueNode, ref options);
			foreach (string key in options.Keys)
				collection.Options[key] = options.GetAsString(key, "");

			// A leading '/' is trimmed because Path.Combine returns a rooted second path on its
			// own; basePath "/data/pkg" with imagesDir "/pages" gives "/data/pkg/pages", and with
			// no imagesDir it gives basePath itself.
			string imagesPath = Path.Combine(basePath, collection.GetOption("imagesDir", "").TrimStart('/'));
			// Without a thumbsDir, thumbnails use the imagesDir folder.
			string thumbsPath = Path.Combine(basePath, collection.GetOption("thumbsDir", collection.GetOption("imagesDir", "")).TrimStart('/'));

			// Parsed once with an empty prefix, so the pages' assetId values match the raw ids.
			List<Asset> assets = new AssetsParser(Diagnostics).ParseAssets(issueId, basePath, issueNode, "").ToList();

			int index = 0;
			foreach (XElement node in TryParseItems(issueNode.Element("pages"), "page"))
			{
				// A page without an id gets its 1-based position: the third page becomes "3".
				string id = LoadAttribute(node, "id", false, (index + 1).ToString());
				string reference = LoadChildValue(node, "ref", false, "");

				Page page = new Page(id, collection);
				page.Title = LoadChildValue(node, "title", false, "Page " + (index + 1).ToString());
				// Definition is always the position, even when the page has its own id.
				page.Definition = (index + 1).ToString();
				page.EditorWidth = LoadAttribute<int>(node, "editorWidth", false, 0);

				// The type is matched case-insensitively; a missing or unknown type becomes Image.
				switch (LoadAttribute(node, "type", false, "image").ToLower())
				{
					case "pdf":
						page.Type = PageContentType.PDF;
						break;
					case "picture":
						page.Type = PageContentType.Picture;
						break;
					default:
						page.Type = PageContentType.Image;
						break;
				}

				// The basePath lookup is passed as the last argument of the imagesPath lookup; an
				// empty result is only warned about, and the page is still added.
				string source = MakeFileValue(imagesPath, reference, MakeFileValue(basePath, reference, ""));
				if (string.IsNullOrEmpty(source))
					Diagnostics.WriteWarning("'{0}': page '{1}' has no image '{2}'", GetParsingName(), id, reference);
				// The thumb reference defaults to the page's ref, with source as the last
				// argument, so a page without a thumbnail can reuse its own image.
				string thumb = MakeFileValue(thumbsPath, LoadChildValue(node, "thumb", false, reference), source);
				page.SetSourceImagePathComponents(source, source, thumb);

				foreach (XElement assetRef in TryParseItems(node.Element("assets"), "asset"))
				{
					string assetId = LoadAttribute(assetRef, "assetId", false, "");
					// Unknown asset ids are skipped silently; with duplicate ids the first asset
					// wins.
					Asset asset = assets.FirstOrDefault(a => a.Id == assetId);
					if (asset != null)
						page.Assets.Add(asset);
				}

				collection.Pages.Add(page);
				// index counts parsed page elements only, which keeps default ids and titles in
				// step with page order.
				index++;
			}

			Diagnostics.WriteInfo("Issue '{0}': {1} pages", issueId, collection.Pages.Count);
			return collection;
		}
	}
}
