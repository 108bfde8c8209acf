/*
 * Manages presentations for the UI: clipping module items into a presentation as gallery items or
 * slides, and creating, picking, copying, editing, deleting, sending and sharing presentations.
 * Most operations open a UI controller or a confirmation dialog and carry on in a callback. Slow
 * work such as clipping many items, deleting, and packaging plus uploading runs inside a progress
 * popup, and status messages and caller callbacks run from completion or main-thread delegates.
 * Every database access opens its own short-lived store in a using block, so no store is shared
 * between calls. Clipping flows CreateClipButton → PickPresentation → HandlePinningTypes →
 * ClipItemToPresentation for each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Controllers;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Presentations;
using Cyvetix.Folio.Stores;
using Cymetra;
using Cymetra.Interfaces;
using Cymetra.Network;
using Cymetra.UI;
using Cymetra.And.Controls;

namespace Cyvetix.Folio {
	public class PresentationManager {

		public const string SharePackageFolder = "packages-presentations";

		/// <summary>
		/// Builds a PresentationItem from the module item and saves it under presentationId,
		/// throwing when no presentation has that id. The return value only says whether the module
		/// system could resolve the new item: the item is saved either way, so false means "stored
		/// but may not display". A non-empty position marks a spot inside the item and also copies
		/// the item's description.
		/// </summary>
		public bool ClipItemToPresentation(ModuleItem item, bool asSlide, bool notify, int presentationId, string position = "") {
			bool clipped = true;

			// Slide preparation runs before ProcessItemForClipping, and the item it returns, which
			// may not be the argument, supplies every field copied below.
			if (asSlide) {
				item.PrepareAsSlide(position);
			}
			item = CustomSlide.ProcessItemForClipping(item);

			using (Stores.Presentations presentations = new Stores.Presentations()) {
				Presentation preso = presentations.GetById(presentationId);

				if (preso == null) {
					throw new Exception("Presentation id is invalid");
				}

				PresentationItem pi = new PresentationItem();
				pi.IsSlide = asSlide;
				pi.PresentationID = preso.ID;
				pi.ModuleType = item.ModuleType;
				pi.ModuleId = item.ModuleId;
				pi.PackageId = item.PackageId;
				pi.ModuleItemId = item.Id;
				pi.ModuleItemPosition = position;
				pi.ModuleItemKey = item.Key;

				// Only positioned clips carry the item's description; whole-item clips leave
				// Description unset.
				if (!string.IsNullOrWhiteSpace(position)) {
					pi.Description = item.Description;
				}

				// Resolution only sets the return value; a null result does not stop the add
				// below.
				if (AppManager.Modules.ResolvePresentationItem(pi, false) == null) {
					clipped = false;
				}

				using (PresentationItems items = new PresentationItems()) {
					// Batch callers in this document pass notify false and fire one change event
					// after all items are added.
					if (notify) {
						items.Add(pi);
					}
					else {
						items.AddWithoutNotification(pi);
					}
				}
			}

			return clipped;
		}

		/// <summary>
		/// Resolves the items for the chosen pin type on a worker thread, clips each into the
		/// presentation, then reports a summary and fires one PresentationsChanged. The
		/// presentation is loaded before the background work so its title is available for the
		/// messages.
		/// </summary>
		protected void HandlePinningTypes(PinItemContext context, int presentationId, PinItemType selection) {
			Presentation preso = null;

			if (context == null || context.Resolver == null) {
				return;
			}

			using (Stores.Presentations presentations = new Stores.Presentations()) {
				preso = presentations.GetById(presentationId);
			}

			// Only AllToSlides and OneToSlides clip as slides; every other pin type clips as
			// gallery items.
			bool asSlide = selection == PinItemType.AllToSlides || selection == PinItemType.OneToSlides;
			float total = 0;
			float current = 0;
			float pinned = 0;

			IPopupProgress box = AppManager.UI.GetNewProgressPopup();
			box.TitleText = "Clip To Presentation";
			box.DetailText = "";
			box.Mode = PopupProgressMode.Indeterminate;

			// The popup is only shown for the "All" selections; single-item clips run without it,
			// yet Hide is still called at the end.
			if (selection == PinItemType.AllToGallery || selection == PinItemType.AllToSlides) {
				box.Show(true);
			}
			Threading.InvokeOnWorkerThread(delegate {
				List<PinItem> items = new List<PinItem>();
				context.Resolver(selection, items);

				total = items.Count;
				// Counters are floats so current / total gives a fraction; current starts at 1, so
				// with 4 items the progress goes 0.25, 0.5, 0.75, 1.0 and the first label reads
				// "Clipping item 1".
				current = 1;
				foreach (PinItem item in items) {
					box.DetailText = string.Format("Clipping item {0}", current);
					box.Progress = current / total;
					// notify is false so each add stays silent; the completion delegate fires a
					// single change event instead.
					if (this.ClipItemToPresentation(item.Item, asSlide, false, presentationId, item.ItemPosition)) {
						pinned++;
					}
					current++;
				}
			}, delegate {
				string word = "Item";
				string plural = "items";
				if (asSlide) {
					word = "Slide";
					plural = "slides";
				}
				// pinned counts items that resolved, so total 5 with pinned 3 reads "5 items were
				// clipped, but 2 may not be available". With no items both counters are 0, so the
				// plural success message reports 0 items.
				if (pinned != total) {
					if (total == 1) {
						AppManager.UI.StatusPopup.ShowFailed(string.Format("{0} was clipped, but may not be available.\nBe sure all packages are up to date.", word));
					}
					else {
						AppManager.UI.StatusPopup.ShowFailed(string.Format("{0} {1} were clipped, but {2} may not be available.\nBe sure all packages are up to date.",
							total, plural, total - pinned, preso.Title));
					}
				}
				else if (total == 1) {
					AppManager.UI.StatusPopup.ShowAction(string.Format("{0} has been clipped to '{1}'", word, preso.Title));
				}
				else {
					AppManager.UI.StatusPopup.ShowAction(string.Format("{0} {1} have been clipped to '{2}'", total, plural, preso.Title));
				}
				AppManager.Events.FirePresentationsChanged();
				box.Hide(true);
			});
		}

		/// <summary>
		/// The pin type is fixed on tap as the first PinItemType value, in declaration order, that
		/// the context supports; when none is supported FirstOrDefault gives the enum's default
		/// value. Clipping starts only if the picker reports a choice.
		/// </summary>
		public ToolbarButton CreateClipButton(PinItemContext context) {
			return new CommandBarButton(IconType.Bookmark, "Clip", (sender, e) => {
				PinItemType selection = Enum.GetValues(typeof(PinItemType)).Cast<PinItemType>().FirstOrDefault(t => context.HasType(t));

				PickPresentation(delegate (bool picked, int presentationId) {
					if (picked) {
						HandlePinningTypes(context, presentationId, selection);
					}
				});
			});
		}

		/// <summary>
		/// Opens and disposes its own store for this single lookup.
		/// </summary>
		public static Presentation GetPresentation(int presentationId) {
			using (Stores.Presentations presentations = new Stores.Presentations()) {
				return presentations.GetById(presentationId);
			}
		}

		public void PushPresentation(Presentation presentation) {
			AppManager.UI.Navigate("folio://presentations/presentation/" + presentation.ID);
		}

		/// <summary>
		/// The edit controller gets true here, as in CopyPresentation, whereas EditPresentation
		/// passes false with an existing presentation. newPres.ID is read after the controller
		/// finishes, so the callback gets the ID from the edit flow.
		/// </summary>
		public void AddNewPresentation(Action<bool, int> callback) {
			Presentation newPres = new Presentation();

			PresentationEditController controller = AppManager.UI.GetUIController<PresentationEditController>(UIControllerType.PresentationEditController);
			controller.Invoke(newPres, true, delegate (bool created) {
				if (created) {
					AppManager.UI.StatusPopup.ShowCreated(string.Format("Presentation '{0}' created", newPres.Title));
				}

				if (callback != null) {
					callback(created, newPres.ID);
				}
			});
		}

		/// <summary>
		/// The picker's first argument, named created, tells whether a presentation was chosen; it
		/// is passed through unchanged.
		/// </summary>
		public void PickPresentation(Action<bool, int> callback) {
			PresentationPickController controller = AppManager.UI.GetUIController<PresentationPickController>(UIControllerType.PresentationPickController);
			controller.Invoke(delegate (bool created, int id) {
				if (callback != null) {
					callback(created, id);
				}
			});
		}

		public void DeletePresentation(Presentation presentation) {
			DeletePresentation(presentation, null);
		}

		/// <summary>
		/// After confirmation, deletes the presentation's items and then the presentation behind a
		/// progress popup. A declined dialog calls callback(false); success calls callback(true)
		/// from the main thread.
		/// </summary>
		public void DeletePresentation(Presentation presentation, Action<bool> callback) {
			MessageBox.Confirm("Delete Presentation", "Are you sure you want to delete this presentation?", delegate (bool ok) {
				if (ok) {
					IPopupProgress progress = AppManager.UI.GetNewProgressPopup();
					progress.Mode = PopupProgressMode.Indeterminate;
					progress.TitleText = "Deleting '" + presentation.Title + "'";
					progress.DetailText = "";

					progress.ShowWhileExecuting(delegate {
						// The title is copied before deletion so the status message can still show
						// it.
						string title = presentation.Title;

						// Items go first so no item is left pointing at a removed presentation ID.
						using (PresentationItems items = new PresentationItems()) {
							items.DeleteAllForPresentation(presentation.ID);
						}
						using (Stores.Presentations presentations = new Stores.Presentations()) {
							presentations.Delete(presentation);
						}

						Threading.InvokeOnMainThread(delegate {
							AppManager.UI.StatusPopup.ShowAction(string.Format("Presentation '{0}' deleted", title));
							if (callback != null) {
								callback(true);
							}
						});

					}, true);
					// Returning here keeps callback(false) below for the declined case only.
					return;
				}

				if (callback != null) {
					callback(false);
				}
			});
		}

		public void DeletePresentations(IEnumerable<Presentation> presentations) {
			DeletePresentations(presentations, null);
		}

		/// <summary>
		/// Null or empty input calls callback(false) with no prompt, and exactly one presentation
		/// takes the single-delete path and its wording. Otherwise the sequence is copied into a
		/// list so it is enumerated once and stays fixed while the dialog is open.
		/// </summary>
		public void DeletePresentations(IEnumerable<Presentation> presentations, Action<bool> callback) {
			if (presentations == null || presentations.Count() == 0) {
				if (callback != null) {
					callback(false);
				}
				return;
			}

			if (presentations.Count() == 1) {
				DeletePresentation(presentations.FirstOrDefault(), callback);
				return;
			}

			List<Presentation> presList = new List<Presentation>();
			presList.AddRange(presentations);

			MessageBox.Confirm("Delete " + presList.Count().ToString() + " Presentations", "Are you sure you want to delete these presentation?", delegate (bool ok) {
				if (ok) {
					IPopupProgress progress = AppManager.UI.GetNewProgressPopup();
					progress.Mode = PopupProgressMode.Indeterminate;
					progress.TitleText = "Deleting " + presList.Count().ToString() + " presentations";
					progress.DetailText = "";

					progress.ShowWhileExecuting(delegate {
						// Each presentation is removed items first, then the record, as in the
						// single delete; one status message covers the whole batch.
						foreach (Presentation presentation in presList) {
							string title = presentation.Title;

							using (PresentationItems items = new PresentationItems()) {
								items.DeleteAllForPresentation(presentation.ID);
							}
							using (Stores.Presentations store = new Stores.Presentations()) {
								store.Delete(presentation);
							}
						}

						Threading.InvokeOnMainThread(delegate {
							AppManager.UI.StatusPopup.ShowAction(string.Format("{0} presentations deleted", presList.Count()));
							if (callback != null) {
								callback(true);
							}
						});

					}, true);
					return;
				}

				if (callback != null) {
					callback(false);
				}
			});
		}

		/// <summary>
		/// Pre-fills a new presentation with the source's description, icon and category, owned by
		/// the current user rather than the source's owner; the title comes from the edit dialog.
		/// After creation the source items are copied; on failure the new presentation is rolled
		/// back and created becomes false, though newPres.ID is still passed to the callback.
		/// </summary>
		public void CopyPresentation(Presentation presentation, Action<bool, int> callback) {
			Presentation newPres = new Presentation();
			newPres.Description = presentation.Description;
			newPres.Icon = presentation.Icon;
			newPres.Username = AppManager.Users.CurrentUser.UserName;
			newPres.Category = presentation.Category;

			PresentationEditController controller = AppManager.UI.GetUIController<PresentationEditController>(UIControllerType.PresentationEditController);
			controller.Invoke(newPres, true, delegate (bool created) {
				if (created) {
					using (Stores.Presentations presentations = new Stores.Presentations()) {
						if (presentations.CopyPresentationItems(presentation.ID, newPres.ID)) {
							AppManager.Events.FirePresentationsChanged();
							AppManager.UI.StatusPopup.ShowCreated(string.Format("Presentation '{0}' created", newPres.Title));
						}
						else {
							// Rollback removes any partially copied items before the presentation
							// record itself.
							created = false;
							using (PresentationItems items = new PresentationItems()) {
								items.DeleteAllForPresentation(newPres.ID);
							}
							presentations.Delete(newPres);
							MessageBox.Alert("Duplicate Failed", "The presentation could not be duplicated");
						}
					}
				}

				if (callback != null) {
					callback(created, newPres.ID);
				}
			});
		}

		public void EditPresentation(Presentation pres, Action<bool> callback) {
			PresentationEditController controller = AppManager.UI.GetUIController<PresentationEditController>(UIControllerType.PresentationEditController);
			// The caller's callback goes straight to the controller, so it runs only as that
			// controller calls it.
			controller.Invoke(pres, false, callback);
		}

		/// <summary>
		/// Two gates run before the send dialog: the send server must be reachable and the
		/// presentation must hold at least one slide item, since gallery items alone are not
		/// counted. Failing either returns without calling the callback.
		/// </summary>
		public void SendPresentation(Presentation pres, Action<bool> callback) {
			if (!Availability.IsServerAvailable(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL, false, "send presentations")) {
				return;
			}
			using (PresentationItems presentationItems = new PresentationItems()) {
				if (presentationItems.GetByPresentationId(pres.ID).Where(pi => pi.IsSlide).Count() == 0) {
					MessageBox.Alert("No Slides", "You may not send a presentation that has no slides. Please add a slide and try sending again.");
					return;
				}
			}
			PresentationSendController controller = AppManager.UI.GetUIController<PresentationSendController>(UIControllerType.PresentationSendController);
			controller.Invoke(pres, callback);
		}

		/// <summary>
		/// Unlike sending, any item satisfies the non-empty check. After confirmation the
		/// presentation is packaged and uploaded inside a progress popup, and the result goes to
		/// the callback from the main thread. Failing an early gate returns without the callback;
		/// declining calls callback(false).
		/// </summary>
		public void SharePresentation(Presentation pres, Action<bool> callback) {
			if (!Availability.IsServerAvailable(AppManager.Content.Shell.PresentationSettings.SharePackageServerURL, false, "share presentations")) {
				return;
			}
			using (PresentationItems presentationItems = new PresentationItems()) {
				if (presentationItems.GetByPresentationId(pres.ID).Count() == 0) {
					MessageBox.Alert("No Items", "You may not share an empty presentation. Please add something and try sharing again.");
					return;
				}
			}

			MessageBox.Confirm("Share Presentation", "This will share this presentation with other users. Do you want to continue?", delegate (bool yes) {
				if (yes) {
					//show a progress bar and do stuff
					IPopupProgress progress = AppManager.UI.GetNewProgressPopup();
					progress.Mode = PopupProgressMode.Indeterminate;
					progress.TitleText = "Sharing '" + pres.Title + "'";
					progress.DetailText = "Preparing...";

					progress.ShowWhileExecuting(delegate {
						bool result = false;
						string message = "";
						try {
							User user = AppManager.Users.CurrentUser;
							// An ownerless presentation is assigned to the current user here,
							// which changes pres itself before packaging.
							if (string.IsNullOrEmpty(pres.Username)) {
								pres.Username = user.UserName;
							}

							// The file name is "<username>_<title>", with each part passed through
							// StripNonAlphaNumericAndSpaces and given "anonymous" and "empty" as
							// the respective fallback arguments.
							string filename = string.Format("{0}_{1}", Utility.StripNonAlphaNumericAndSpaces(pres.Username, "anonymous"), Utility.StripNonAlphaNumericAndSpaces(pres.Title, "empty"));

							PresentationPackager packager = new PresentationPackager(pres, filename, false);

							//we need to collect as many details as possible about the user leaving the package
							packager.Info.Add("user", user.FullName);
							packager.Info.Add("username", user.UserName);
							// Each additional user field is stored under its name with a "user-"
							// prefix.
							foreach (string field in user.GetAdditionalFields()) {
								packager.Info.Add("user-" + field, user.GetValue(field));
							}
							packager.Info.Add("category", pres.Category);
							packager.Info.Add("title", pres.Title);
							packager.Info.Add("description", pres.Description);

							// The package is disposed once publishing returns; the upload label is
							// set through GetCurrentProgressPopup rather than the local progress
							// variable.
							using (PresentationPackage package = packager.CreatePackage(AppManager.Content.Shell.PresentationSettings.SharePackageServerURL)) {
								AppManager.UI.GetCurrentProgressPopup().DetailText = string.Format("Uploading version {0}...", package.Version.ToString());
								package.Publish(AppManager.Content.Shell.PresentationSettings.SharePackageServerURL, AppManager.Content.Shell.PresentationSettings.SharePackageServerAPI);
								message = string.Format("Presentation '{0}' was shared successfully", pres.Title);
								result = true;
							}
						}
						catch (Exception ex) {
							// Any exception from packaging or upload becomes the failure message,
							// and result stays false.
							message = "Sharing presentation failed: " + ex.Message;
						}

						// Status and callback are posted to the main thread, after the work done
						// inside ShowWhileExecuting.
						Threading.InvokeOnMainThread(delegate {
							if (result) {
								AppManager.UI.StatusPopup.ShowSuccess(message);
							}
							else {
								AppManager.UI.StatusPopup.ShowFailed(message);
							}
							if (callback != null) {
								callback(result);
							}
						});

					}, true);
					return;
				}

				if (callback != null) {
					callback(false);
				}
			});
		}
	}
}
