/*
 * Static entry point for sessions: creates, starts, ends, shows, hides, edits, sends and deletes
 * them through a SessionController fetched once, and keeps session-bound presentations (intro,
 * favorites, inserted copies) tagged with the session ID and a special type. Most operations first
 * check IsSessionActive and otherwise do nothing or report false. Favoriting relies on a pin
 * context that SetPinItemContext keeps only while a session is active. Deleting a session removes
 * each bound presentation's items, then those presentations, then the session record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
	public static class SessionManager {
		private static SessionController _sessionController;
		/// <summary>
		/// Holds the pin context for AddFavorite; it is cleared whenever it is set outside an
		/// active session.
		/// </summary>
		private static PinItemContext _pinItemContext;
		/// <summary>
		/// Fetches the controller on first access and caches it for every later call.
		/// </summary>
		private static SessionController SessionController {
			get {
				if (_sessionController == null) {
					_sessionController = AppManager.UI.GetUIController<SessionController>(UIControllerType.SessionController);
				}
				return _sessionController;
			}
		}

		/// <summary>
		/// Once the flyout reports creation, an "Intro" presentation is always added for the new
		/// session. presentationId 0 fills it with one custom slide built from the session title;
		/// any other id copies that presentation's items into it. The flyout is disposed after the
		/// callback whether or not a session was created.
		/// </summary>
		public static void AddNewSession(int presentationId, Action<bool, int> callback) {
			Session newSession = new Session();

			SessionEditController flyout = AppManager.UI.GetUIController<SessionEditController>(UIControllerType.SessionEditController);
			flyout.Invoke(newSession, true, delegate (bool created) {
				if (created) {
					//add intro presentation for each new session
					using (Stores.Presentations pStore = new Stores.Presentations()) {
						Presentation intro = new Presentation();
						// intro.ID is read after Add, so the slide item and any copied items
						// attach to the stored intro presentation.
						intro.SessionID = newSession.ID;
						intro.Type = PresentationSpecialType.SessionIntro;
						intro.Username = "";
						intro.Title = "Intro";
						intro.Description = "An introduction to your presentation. Please read me.";
						pStore.Add(intro); //store it!

						if (presentationId == 0) {
							//they picked "Intro" which means build the intro with info from session state
							//add an intro slide for them
							CustomSlideState state = CustomSlideState.NewState();
							state.Title = newSession.Title;
							state.Body = "Include details here...";

							// The intro slide is added only when CreateSlideFromState succeeds;
							// otherwise the intro stays empty.
							if (SessionController.CreateSlideFromState(state)) {
								//ok, we got a good state out of that, so make an item to insert into the new presentation
								//note the presentation id and save it
								PresentationItem item = CustomSlide.FromState(state).AsPresentationItem();
								item.PresentationID = intro.ID;

								using (PresentationItems pi = new PresentationItems()) {
									pi.AddWithoutNotification(item);
								}
							}
						}
						else {
							//copy everything from the presentation into this new one
							pStore.CopyPresentationItems(presentationId, intro.ID);
						}
					}
					AppManager.UI.StatusPopup.ShowCreated(string.Format("Session started"));
					AppManager.Events.FireSessionsChanged();
				}

				if (callback != null) {
					callback(created, newSession.ID);
				}
				flyout.Dispose();

			});
		}

		/// <summary>
		/// Gives the session a new GUID key the first time it is started and saves it; later starts
		/// keep the existing key. The controller starts before the mode-change event fires and the
		/// app navigates home.
		/// </summary>
		public static void StartSession(int sessionId) {
			using (Stores.Sessions sessions = new Stores.Sessions()) {
				Session session = sessions.GetById(sessionId);
				if (string.IsNullOrWhiteSpace(session.Key)) {
					session.Key = Guid.NewGuid().ToString();
					sessions.Update(session);
				}
			}
			SessionController.Start(sessionId);
			AppManager.Events.FireSessionModeChanged();
			//hey hey, step to the home page
			AppManager.UI.Navigate("folio://root");
		}

		public static void EndSession() {
			// Returning early keeps SessionModeChanged from firing when no session was running.
			if (!SessionController.IsActive) {
				return;
			}
			SessionController.End();
			AppManager.Events.FireSessionModeChanged();
		}

		public static void ShowSession() {
			if (SessionController.IsVisible) {
				return;
			}

			SessionController.Show();
		}

		public static void HideSession() {
			if (!SessionController.IsVisible) {
				return;
			}

			SessionController.Hide();
		}

		public static bool IsSessionVisible {
			get {
				return SessionController.IsVisible;
			}
		}

		public static bool IsSessionActive {
			get {
				return SessionController.IsActive;
			}
		}

		/// <summary>
		/// Edits the active session's stored record with false passed to the flyout, as for an
		/// existing session. With no active session the callback gets false at once;
		/// SessionsChanged fires only on success, and the flyout is disposed after the callback.
		/// </summary>
		public static void EditSession(Action<bool> callback) {
			if (!IsSessionActive) {
				if (callback != null) {
					callback(false);
				}
				return;
			}

			Session session = null;
			using (Stores.Sessions sessions = new Stores.Sessions()) {
				session = sessions.GetById(SessionController.SessionId);
			}

			SessionEditController flyout = AppManager.UI.GetUIController<SessionEditController>(UIControllerType.SessionEditController);
			flyout.Invoke(session, false, delegate (bool success) {
				//some kind of change?
				if (success) {
					AppManager.Events.FireSessionsChanged();
				}
				if (callback != null) {
					callback(success);
				}
				flyout.Dispose();

			});
		}

		/// <summary>
		/// Requires an active session, a reachable send server, and at least one intro, favorites
		/// or other presentation bound to the session. Unlike SendPresentation, every failed check
		/// calls callback(false).
		/// </summary>
		public static void SendSession(Action<bool> callback) {
			if (!IsSessionActive) {
				if (callback != null) {
					callback(false);
				}
				return;
			}

			Session session = null;
			using (Stores.Sessions sessions = new Stores.Sessions()) {
				session = sessions.GetById(SessionController.SessionId);
			}
			if (!Availability.IsServerAvailable(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL, false, "send session")) {
				if (callback != null) {
					callback(false);
				}
				return;
			}
			using (Stores.Presentations p = new Stores.Presentations()) {
				if (p.GetBySession(SessionController.SessionId, PresentationSpecialType.SessionFavorites).Count() == 0 &&
					p.GetBySession(SessionController.SessionId, PresentationSpecialType.SessionIntro).Count() == 0 &&
					p.GetBySession(SessionController.SessionId, PresentationSpecialType.SessionOther).Count() == 0
				) {
					MessageBox.Alert("Nothing to Send", "You may not send a session that has no content. Please add an intro slide and try sending again.");
					if (callback != null) {
						callback(false);
					}
					return;
				}
			}
			SessionSendController controller = AppManager.UI.GetUIController<SessionSendController>(UIControllerType.SessionSendController);
			controller.Invoke(session, callback);
		}

		/// <summary>
		/// Outside a session the context is cleared whatever is passed. Favoriting is enabled only
		/// when the context supports OneToSlides.
		/// </summary>
		public static void SetPinItemContext(PinItemContext pinItemContext) {
			if (!IsSessionActive) {
				_pinItemContext = null;
				return;
			}
			_pinItemContext = pinItemContext;
			if (pinItemContext != null) {
				SessionController.CanFavorite = pinItemContext.HasType(PinItemType.OneToSlides);
			}
			else {
				SessionController.CanFavorite = false;
			}

		}

		/// <summary>
		/// Resolves OneToSlides items from the stored context, finds or creates this session's
		/// Favorites presentation, clips each item as a slide without per-item notification, then
		/// fires SessionsChanged once.
		/// </summary>
		public static void AddFavorite() {
			if (!IsSessionActive) {
				return;
			}
			if (_pinItemContext == null) {
				return;
			}

			List<PinItem> items = new List<PinItem>(); //only going to add one, but use the resolve
			_pinItemContext.Resolver(PinItemType.OneToSlides, items);

			if (items.Count == 0) {
				return;
			}

			Presentation preso = null;

			using (Stores.Presentations p = new Stores.Presentations()) {
				List<Presentation> presos = p.GetBySession(SessionController.SessionId, PresentationSpecialType.SessionFavorites);

				// Favorites is created lazily on the first favorite; later calls reuse the first
				// match.
				if (presos.Count == 0) {
					//create a new favorites for this session
					preso = new Presentation();
					preso.SessionID = SessionController.SessionId;
					preso.Type = PresentationSpecialType.SessionFavorites;
					preso.Username = "";
					preso.Title = "Favorites";
					preso.Description = "Items that you chose as favorites during your presentation";

					p.Add(preso);
				}
				else {
					preso = presos.First();
				}
			}

			foreach (PinItem item in items) {
				AppManager.Presentations.ClipItemToPresentation(item.Item, true, false, preso.ID, item.ItemPosition);
			}
			AppManager.Events.FireSessionsChanged();
		}

		/// <summary>
		/// The loaded presentation object itself is rebound to the session as SessionOther and
		/// passed to Add; its ID after Add receives the item copy while presentationId still names
		/// the source. A failed copy is rolled back; any exception is tracked and shown, and both
		/// paths return false.
		/// </summary>
		public static bool InsertPresentation(int presentationId) {
			if (!IsSessionActive) {
				return false;
			}

			//find this presentation and make a copy of it
			try {
				using (Stores.Presentations p = new Stores.Presentations()) {
					Presentation copy = p.GetById(presentationId);
					// GetById's result is used without a null check, so a missing id lands in the
					// catch below.
					copy.SessionID = SessionController.SessionId;
					copy.Type = PresentationSpecialType.SessionOther;
					copy.Imported = false; //not imported now; this presentation is bound to the session package
					p.Add(copy);
					if (!p.CopyPresentationItems(presentationId, copy.ID)) {
						using (PresentationItems items = new PresentationItems()) {
							items.DeleteAllForPresentation(copy.ID);
						}
						p.Delete(copy);
						AppManager.UI.StatusPopup.ShowFailed("Failed to add presentation");
						return false;
					}
				}
				AppManager.UI.StatusPopup.ShowCreated(string.Format("Presentation added"));
				AppManager.Events.FireSessionsChanged();
				return true;
			}
			catch (Exception ex) {
				TrackingManager.TrackException(ex, "Couldn't add presentation to session");
				AppManager.UI.StatusPopup.ShowFailed("Failed to add presentation");
			}
			return false;
		}

		/// <summary>
		/// Ends the session first when it is the active one, then removes intro, favorites and
		/// inserted presentations with their items, then the session record, and fires
		/// SessionsChanged once at the end.
		/// </summary>
		public static void DeleteSession(int sessionId) {
			if (SessionController.IsActive && sessionId == SessionController.SessionId) {
				EndSession();
			}

			using (Stores.Presentations p = new Stores.Presentations()) {
				List<Presentation> presos = p.GetBySession(sessionId, PresentationSpecialType.SessionIntro);
				foreach (Presentation preso in presos) {
					using (PresentationItems items = new PresentationItems()) {
						items.DeleteAllForPresentation(preso.ID);
					}
					p.Delete(preso);
				}
			}

			//yup, use same things for favorites and the presentations inserted into the session
			using (Stores.Presentations p = new Stores.Presentations()) {
				List<Presentation> presos = p.GetBySession(sessionId, PresentationSpecialType.SessionFavorites);
				// Favorites and inserted presentations are merged into one list so a single loop
				// removes both.
				presos.AddRange(p.GetBySession(sessionId, PresentationSpecialType.SessionOther));
				foreach (Presentation preso in presos) {
					using (PresentationItems items = new PresentationItems()) {
						items.DeleteAllForPresentation(preso.ID);
					}
					p.Delete(preso);
				}
			}

			using (Stores.Sessions sessions = new Stores.Sessions()) {
				Session session = sessions.GetById(sessionId);
				sessions.Delete(session);
			}

			AppManager.Events.FireSessionsChanged();
		}
	}
}
