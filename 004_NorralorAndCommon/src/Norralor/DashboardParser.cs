/*
 * Reads a shell package's <dashboard> element into DashboardSettings: its options, its <metadata>
 * key/value pairs and one Widget for each <widget>. Background and widget file references are
 * turned into file values relative to the package path. The method returns false when parsing
 * throws and true otherwise, including when the element is absent.
 */
using Cyvetix.ContentParsers;
using Norralor.Models;
using System;
using System.Xml.Linq;

namespace Norralor
{
    public class DashboardParser : Parserbase
    {
		public DashboardParser() : base(Cyvetix.Folio.AppManager.Content.Diagnostics)
		{ }

        public bool LoadFromXml(XElement root, string packageId, string packagePath, ref DashboardSettings dashboard)
        {
            try
            {
                // The caller's object is replaced before parsing begins, so a null root yields
                // empty settings and true. After an exception the caller keeps whatever was loaded
                // up to that point.
                dashboard = new DashboardSettings();

                if (root != null)
                {
                    LoadOptions(root, ref dashboard.Options);

                    foreach (var mi in TryParseItems(root.Element("metadata"), "meta", false))
                        dashboard.Metadata.Set(LoadAttribute(mi, "key", true, ""), mi.Value);

                    // These two options hold paths inside the package; they are rewritten as file
                    // values only when present.
                    foreach (var key in new string[] { "background-image", "background-file" })
                    {
                        if (dashboard.Options.Has(key))
                        {
                            var s = dashboard.Options.GetAsString(key);
                            dashboard.Options.SetAsFile(key, MakeFileValue(packagePath, s, "", false));
                        }
                    }

                    foreach (var wi in TryParseItems(root.Element("widgets"), "widget", false))
                    {
                        var W = new Widget();

                        LoadOptions(wi, ref W.Options);

                        W.Id = LoadAttribute(wi, "id", false, "");
                        W.Type = LoadAttribute(wi, "type", false, "");
                        W.Title = LoadAttribute(wi, "title", false, "");
                        W.Height = LoadAttribute<float>(wi, "height", false, 0);
                        // An absent image or html attribute is passed on as "" to MakeFileValue.
                        W.Image = MakeFileValue(packagePath, LoadAttribute(wi, "image", false, ""), "", false);
                        W.Html = MakeFileValue(packagePath, LoadAttribute(wi, "html", false, ""), "", false);
                        // Widgets preload unless they say preload="false"; an absent height is 0.
                        W.Preload = LoadAttribute<bool>(wi, "preload", false, true);

                        dashboard.Widgets.Add(W);
                    }
                }

                Diagnostics.WriteInfo("{0} Widgets were loaded", dashboard.Widgets.Count);
                return true;
            }
            catch (Exception x)
            {
                Diagnostics.WriteWarning("DashboardParser threw exception '{0}'", x.Message);
            }

            return false;
        }
    }
}
