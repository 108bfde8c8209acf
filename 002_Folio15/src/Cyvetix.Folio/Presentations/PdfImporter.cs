/*
 * Turns a PDF file on disk into a new local presentation, with one non-editable image slide per
 * page. Import checks the file, opens it through the Cymetra PDF service, builds a temporary
 * collection of page entries, renders each page through a processing pool into a custom slide, and
 * saves the presentation and its items to the stores. The work runs under a progress popup, and
 * status messages go through the main thread. The optional callback gets true only after
 * everything is stored and the source PDF is deleted.
 */
using System;
using System.IO;
using Cymetra;
using Cymetra.And;
using Cymetra.UI;
using Cymetra.Viewer;
using Cymetra.Assets;
using Cymetra.Interfaces;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;
using System.Collections.Generic;
using Cyvetix.Folio.Mspec;
using Cymetra.And.Packaging;

namespace Cyvetix.Folio.Presentations
{
	public static class PdfImporter
	{
		public static void Import(string filePath, Action<bool> callback)
		{
			var fileName = Path.GetFileName(filePath);

			// Ensure valid pdf
			if (!File.Exists(filePath))
			{
				// show failed status
				Threading.InvokeOnMainThread(() => AppManager.UI.StatusPopup.ShowFailed(string.Format("PDF '{0}' was invalid", fileName)));
				// A missing file fails before any popup is shown.
				if (callback != null)
					callback(false);
				return;
			}
			// Rendered page images go under the "r" subfolder of the system temp path.
			var tempPath = Path.GetTempPath ();

			// Start processing
			IPopupProgress prog = AppManager.UI.GetNewProgressPopup();
			prog.Mode = PopupProgressMode.Bar;
			prog.TitleText = "Importing '" + fileName + "'";
			prog.DetailText = "Initializing...";
			prog.ShowWhileExecuting(() =>
				{

					try
					{
						// Create simple viewer processing pools

						var pool = new ProcessingPool<Page>(1);

						// Convert PDF to collection

						var issue = new Issue();
						issue.Collection = new Collection("tmp");
						var collection = issue.Collection;

						collection.Options.Add("pdfSourceDocument", filePath);
						collection.PDFDocumentHelper = Cymetra.Services.Pdf.Document.FromFile(filePath);

						// A null helper means the PDF could not be opened, so the failure is
						// reported and the lambda exits.
						if (collection.PDFDocumentHelper == null)
						{
							Threading.InvokeOnMainThread(() => AppManager.UI.StatusPopup.ShowFailed(string.Format("PDF '{0}' was invalid", fileName)));
							if (callback != null)
								callback(false);
						    return;
						}

						for (var c = 0; c < collection.PDFDocumentHelper.PageCount; c++)
						{
							// Names and paths use 1-based page numbers. For report.pdf, c = 0
							// gives page "pg1", Definition "1", image "r/report.pdf1.jpg" and
							// thumbnail "r/report.pdf-thumb1.jpg" under the temp path.
							var page = new Page("pg" + (c + 1), collection);
							page.Type = Cymetra.Assets.PageContentType.DocumentImage;
							page.Definition = (c + 1).ToString();

							var baseName = Path.GetFileNameWithoutExtension(filePath);
							page.SetSourceImagePathComponents(tempPath + "r", tempPath + "r/" + baseName + ".pdf" + (c + 1) + ".jpg", tempPath + "r/" + baseName + ".pdf-thumb" + (c + 1) + ".jpg");

							// ensure temp path
							if (Directory.Exists(tempPath + "r"))
								Directory.Delete(tempPath + "r", true);
							Directory.CreateDirectory(tempPath + "r");

							collection.Pages.Add(page);
						}

						// Create presentation

						var pres = new Presentation();
						pres.Imported = false;
						pres.Title = fileName;
						pres.Description = "Imported from external PDF file";
						pres.Category = "None";
						pres.Username = AppManager.Users.CurrentUser.UserName;

						var presItems = new List<PresentationItem>();

						var thumbPath = "";

						foreach (Cymetra.Viewer.Page meta in collection.Pages)
						{
							// Each page becomes one job, labelled like "Page 3 of 10". The first
							// job to run leaves its tile image path in thumbPath, which becomes
							// the presentation icon.
							pool.AddJob(meta, "Page " + meta.Definition + " of " + collection.Pages.Count, (m) =>
								{
									m.ProcessImages();

									if (string.IsNullOrEmpty(thumbPath))
										thumbPath = m.GetImagePath(PageImageType.Tile);

									var imagePath = m.GetImagePath(PageImageType.Full);

									var state = CustomSlideState.NewState();
									state.Title = "";
									state.Body = "";
									state.CanEdit = false;
									state.TextBackAlpha = 0f;
									state.TextForeColor = Color.Clear;
									// The full-page render is used as both the background and the
									// generated image. The state is saved before it is turned into
									// a slide item.
									state.BackgroundImage = Image.FromFile(imagePath); ;
									state.SetGeneratedImage(state.BackgroundImage);
									state.Save();

									var item = CustomSlide.FromState(state);
									presItems.Add(item.AsPresentationItem());
								});
						}
						// PercentComplete is scaled to the popup's 0 to 1 range, so 45 gives 0.45.
						// Blank status text keeps the previous detail.
						pool.ProgressUpdate += (object sender, ProgressUpdateEventArgs data) =>
						{
							// display on popup dialog
						    prog.Progress = (float)data.PercentComplete / 100;
							if (!string.IsNullOrWhiteSpace(data.StatusText))
								prog.DetailText = data.StatusText;
						};
						pool.ProcessJobs();

						prog.Mode = PopupProgressMode.Spinner;
						prog.DetailText = "Finalizing...";

						// Cleanup

						collection.PDFDocumentHelper.Dispose();
						// Disposed only after ProcessJobs returns, once every page has been
						// rendered to files.
						issue.Dispose();

						Threading.InvokeOnMainThread(() => 
							{
								pres.IconImage = Image.FromFile(thumbPath);
							});

						// Falls back to the packager's default large icon when Icon is still null.
						if (pres.Icon == null)
							pres.IconImage = PresentationPackager.DefaultIconLarge;

						// The presentation is stored first so that its ID can be written into each
						// item below.
						using (Cyvetix.Folio.Stores.Presentations px = new Cyvetix.Folio.Stores.Presentations())
						{
							px.Add(pres);
						}

						using (PresentationItems pres_item = new PresentationItems()) {
							foreach (var item in presItems)
							{
								item.PresentationID = pres.ID;
								item.Order = -1;
								pres_item.AddWithoutNotification(item);
							}
						}

						// delete temp imgs
						if (Directory.Exists(tempPath + "r"))
							Directory.Delete(tempPath + "r", true);

						// delete the imported PDF file
						if (File.Exists(filePath))
							File.Delete(filePath);

						// show success status
						Threading.InvokeOnMainThread(() => AppManager.UI.StatusPopup.ShowCreated(string.Format("Presentation '{0}' created", fileName)));
						if (callback != null)
							callback(true);
					}
					catch (Exception ex)
					{
						// show failed status
						Threading.InvokeOnMainThread(() => AppManager.UI.StatusPopup.ShowFailed(string.Format("Importing PDF '{0}' failed: {1}", fileName, ex.Message)));
						// Any exception in the steps above shows the failure with the exception
						// message and gives the callback false.
						if (callback != null)
							callback(false);
					}
				}, true);
		}
	}
}
