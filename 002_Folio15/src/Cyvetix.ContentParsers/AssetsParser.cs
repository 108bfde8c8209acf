/*
 * Turns each asset element under root's assets child into an Asset whose id is prefix plus the id
 * attribute, typed by the type attribute and tied to packagePath. Each child element's local name
 * maps to its text in the asset's content. Assets without an id are skipped with a warning in the
 * shared Diagnostics.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Cymetra.Assets;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Reads the &lt;assets&gt;&lt;asset id="..." type="..."&gt;&lt;name&gt;value&lt;/name&gt;...&lt;/asset&gt;&lt;/assets&gt; of a content element.
	/// </summary>
	public class AssetsParser : Parserbase
	{
		public AssetsParser()
		{
		}

		public AssetsParser(Diagnostics diagnostics) : base(diagnostics)
		{
		}

		public IEnumerable<Asset> ParseAssets(string packageId, string packagePath, XElement root, string prefix)
		{
			List<Asset> assets = new List<Asset>();

			TrackParsingBegin(string.Format("Assets {0}", packageId));

			// A null root passes null on instead of being dereferenced.
			foreach (XElement node in TryParseItems(root != null ? root.Element("assets") : null, "asset"))
			{
				// An absent id loads as "" and is caught by the check below.
				string id = LoadAttribute(node, "id", false, "");
				if (string.IsNullOrEmpty(id))
				{
					Diagnostics.WriteWarning("'{0}': asset without id", GetParsingName());
					continue;
				}

				// A prefix "p1-" and id "logo" give "p1-logo"; IssueParser passes "", so its ids
				// stay raw.
				Asset asset = new Asset(prefix + id, LoadAttribute(node, "type", false, ""), packagePath);
				foreach (XElement element in node.Elements())
					asset.Content.Elements[element.Name.LocalName] = element.Value;

				assets.Add(asset);
			}

			// Assets come back in document order.
			return assets;
		}
	}
}
