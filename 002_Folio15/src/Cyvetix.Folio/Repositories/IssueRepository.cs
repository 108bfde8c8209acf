/*
 * Loads issue items for a module and prepares their page images. LoadItems reads each issue child.
 * When a package attribute is set, it parses the issue with the same id from that package's
 * content xml at the package path; otherwise it parses the child itself at the module path. Issues
 * that yield no collection are skipped, and each kept issue gets options, commands and a pin
 * context. ProcessItems queues ProcessImages for every page of the module's issues on a
 * ProcessingPool and forwards the pool's progress percentages to the status.
 */
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.Viewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Cyvetix.Folio.Repositories
{
	public class IssueRepository : ModuleItemRepository
	{
		public IssueRepository() { }

		protected override bool ProcessItems(Module module, ref ProcessingStatus status)
		{
			status.WriteLogMessage("Processing {0}...", module.Title);

			ProcessingPool<Page> p = new ProcessingPool<Page>(1);

			foreach(Issue i in GetItems<Issue>(module)) {
				foreach(Page pg in i.Collection.Pages) {
					p.AddJob(pg, (obj) => {
						obj.ProcessImages();
					});
				}
			}

			// A ref parameter cannot be captured by an anonymous method, so the status is copied
			// into a local that the progress handler uses.
			ProcessingStatus statusCopy = status;
			p.ProgressUpdate += delegate (object sender, ProgressUpdateEventArgs data) {
				statusCopy.WriteStatusChange(data.PercentComplete);
			};

			p.ProcessJobs();

			return true;
		}

		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Issue();
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			List<ModuleItem> items = new List<ModuleItem>();

			try {
				TrackParsingBegin(module);

				foreach(XElement node in TryParseItems(module.XmlNode.Element("issues"), "issue")) {
					string id = LoadAttribute(node, "id", true, "");
					string package = LoadAttribute(node, "package", false, "");
					Issue issue = new Issue();

					if(!String.IsNullOrWhiteSpace(package)) {
						// Get issue xml from given package
						PackageContext pkg = AppManager.Packages.PackageContexts.Where(pc => {
							return pc.Id == package;
						}).FirstOrDefault();

						// If the package, its content element or an issue with a matching id is
						// missing, Collection stays null and the issue is skipped below.
						if(pkg != null && pkg.ContentXml.Element("content") != null) {
							XElement pkgNode = pkg.ContentXml.Element("content").Elements("issue").Where(i => {
								return ((string)i.Attribute("id") == id);
							}).FirstOrDefault();

							if(pkgNode != null) {
								// We have the correct issue node
								// Parse at the path of the content
								issue.Collection = new IssueParser(AppManager.Content.Diagnostics).ParseIssue(id, pkg.Path, pkgNode);
							}
						}
					} else {
						// Not linked, so parse at current path
						issue.Collection = new IssueParser().ParseIssue(id, module.Path, node);
					}

					if(issue.Collection != null) {
						// The item's id, description and thumbnail come from the parsed
						// collection, not from the module XML.
						issue.Id = issue.Collection.Id;
						issue.Description = issue.Collection.Title;
						issue.ThumbPath = issue.Collection.Thumb;
						issue.ModuleId = module.Id;
						issue.PackageId = module.PackageId;
						issue.ModuleType = module.Type;

						LoadOptions(node, ref issue.Options);

						LoadCommands(node, module.Id, module.Path, issue);

						items.Add(issue);
					} else {
						// Skipping here also means the issue never gets a pin context.
						continue;
					}

					PinItemContext c = new PinItemContext();
					c.AddType(PinItemType.OneToSlides, "Current page");
					// A one-page issue offers only "Current page" and "Entire document".
					if(issue.Collection.Pages.Count > 1) {
						c.AddType(PinItemType.AllToSlides, "All pages");
					}
					c.AddType(PinItemType.OneToGallery, "Entire document");

					// The resolver reads SelectedIndex when it is invoked, not when it is built,
					// so "Current page" pins whichever page is selected at that moment.
					c.Resolver = delegate (PinItemType type, List<PinItem> pinItems) {
						if(type == PinItemType.OneToSlides) {
							pinItems.Add(issue.GetPinItem(issue.Collection.Pages[issue.SelectedIndex]));
						} else if(type == PinItemType.AllToSlides) {
							for(int i = 0; i < issue.Collection.Pages.Count; i++) {
								pinItems.Add(issue.GetPinItem(issue.Collection.Pages[i]));
							}
						} else if(type == PinItemType.OneToGallery) {
							pinItems.Add(new PinItem(issue));
						}
					};

					issue.PinItemContext = c;
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return items;
		}
	}
}
