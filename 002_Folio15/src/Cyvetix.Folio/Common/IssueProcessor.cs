using System;
using System.IO;
using System.Xml.Linq;

using Cymetra;
using Cymetra.Viewer;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Common
{
	public class IssueProcessor : ProcessItem
	{
		#region Private fields...

		PackageContext _context;

		#endregion

		#region Ctor...

		public IssueProcessor(PackageContext context, string id)
		{
			// This is the package ID (same as the issue ID).
			Id = id;
			Path = context.Path;
			_context = context;
		}

		#endregion

		#region Protected methods...

		protected override bool SupportsProcessing
		{
			get { return true; }
		}

		protected override bool HandleProcessing(ref ProcessingStatus status)
		{
			bool result = true;

			try
			{
				// Get all issues and process them one after another...
				foreach (XElement element in TryParseItems(_context.ContentXml.Element("content"), "issue", false))
				{
					IssueParser parser = new IssueParser(AppManager.Content.Diagnostics);
					Collection issue = parser.ParseIssue(Id, Path, element);

					status.WriteLogMessage("Processing {0}...", issue.Title);

					// Use a stepped processing pool here for smoother running...
					// UPDATE: using smaller step sizes here doesn't help page processing, because
					// pages invoke sub-parallelism for the large images (like cover images,
					// ads, photos, etc.) within them...
					ProcessingPool<Cymetra.Viewer.Page> processor = new ProcessingPool<Cymetra.Viewer.Page>(1);

					foreach (Page page in issue.Pages)
					{
						processor.AddJob(page, (obj) =>
						{
							obj.ProcessImages();
						});
					}

					// Lambdas cannot capture a ref parameter, so the status is copied to a local
					// for the progress handler.
					ProcessingStatus currentStatus = status;
					// Subscribe before ProcessJobs runs so every progress update from this issue's
					// page jobs is reported.
					processor.ProgressUpdate += (sender, data) =>
					{
						currentStatus.WriteStatusChange(data.PercentComplete);
					};

					processor.ProcessJobs();
				}
			}
			catch (Exception ex)
			{
				// Any failure, whether in parsing or in any page, skips the remaining issues and
				// makes the whole package report false.
				TrackingManager.TrackException(ex, string.Format("Processing: package={0}", Id));
				result = false;
			}

			return result;
		}

		#endregion
	}
}
