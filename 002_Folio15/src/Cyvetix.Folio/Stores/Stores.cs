/*
 * Defines stores for presentations, sessions and users over a FolioSource. Presentations separates
 * ordinary presentations, whose SessionID is null or 0, from those tied to a session. It also
 * filters by owner, pin and import flags, and copies one presentation's items to another. After
 * the base change handling it raises an app-wide presentations event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.IO;

using Cymetra;

using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Stores
{
	public class Presentations : Store<Presentation>
	{
		public Presentations ()
			: base(new FolioSource())
		{
		}

		public override List<Presentation> GetAll()
		{
			// Session-bound presentations are hidden here and in the username, pinned and imported
			// lookups; only GetBySession and GetById reach them.
			return (GetAllComposable ().Where (p => p.SessionID == null || p.SessionID == 0)).ToList ();
		}

		public Presentation GetById(int id)
		{
			return (GetAllComposable ().Where(p => p.ID == id)).FirstOrDefault();
		}

		public List<Presentation> GetByUsername(string username)
		{
			return (GetAllComposable ().Where(p => p.Username == username && (p.SessionID == null || p.SessionID == 0))).ToList ();
		}

		public List<Presentation> GetByPinned(bool pinned)
		{
			return (GetAllComposable ().Where(p => p.Pinned == pinned && (p.SessionID == null || p.SessionID == 0))).ToList ();
		}

		public List<Presentation> GetByImported(bool imported)
		{
			return (GetAllComposable ().Where(p => p.Imported == imported && (p.SessionID == null || p.SessionID == 0))).ToList ();
		}

		public List<Presentation> GetBySession(int sessionId, PresentationSpecialType type = PresentationSpecialType.None)
		{
			// With the default None type every presentation of the session is returned; otherwise
			// only those of that type.
			if (type == PresentationSpecialType.None) {
				return (GetAllComposable ().Where(p => p.SessionID == sessionId)).ToList ();
			} else {
				return (GetAllComposable ().Where(p => p.SessionID == sessionId && p.Type == type)).ToList ();
			}
		}

		public bool CopyPresentationItems(int srcPresentationId, int destPresentationId)
		{
			return CopyPresentationItems (srcPresentationId, destPresentationId, "");
		}

		public bool CopyPresentationItems(int srcPresentationId, int destPresentationId, string type)
		{
			return CopyPresentationItems (srcPresentationId, destPresentationId, type, false);
		}

		public bool CopyPresentationItems(int srcPresentationId, int destPresentationId, string type, bool resetOrders)
		{
			using(var bus = new Cyvetix.Folio.Stores.PresentationItems())
			{
				try 
				{
					var srcItems = bus.GetByPresentationId (srcPresentationId);

					foreach (var srcItem in srcItems) 
					{
						// An empty type copies every item. "slides" copies slide items, and any
						// type equal to ModuleType copies those items as well.
						if (type == "" || (type == "slides" && srcItem.IsSlide) || srcItem.ModuleType == type) {
							srcItem.PresentationID = destPresentationId;

							// Custom slides own files on disk, so each copy gets a new state with
							// its own folder and copies of the spec and generated image. The
							// background image is copied only when present, and the item is
							// pointed at the new state.
							if (srcItem.ModuleId == "custom") 
							{
								var srcState = CustomSlideState.FromId (srcItem.ModuleItemId);
								var state = CustomSlideState.NewState ();

								Directory.CreateDirectory (state.FolderPath);
								File.Copy (srcState.SpecPath, state.SpecPath);
								File.Copy (srcState.GeneratedImagePath, state.GeneratedImagePath);

								if (File.Exists (srcState.BackgroundImagePath))
									File.Copy (srcState.BackgroundImagePath, state.BackgroundImagePath);

								srcItem.PackageId = state.GeneratedImagePath;
								srcItem.ModuleItemId = state.Id;
							}

							if (resetOrders)
								srcItem.Order = -1;
								
							// The loaded source item itself is re-targeted and added, so the copy
							// keeps every field not changed above.
							bus.AddWithoutNotification (srcItem);	
						}
					}

					return true;
				}
				catch (Exception ex) {
					TrackingManager.TrackException (ex, "Couldn't copy presentation items");
				}
			}

			return false;
		}

		protected override void OnStoreChanged ()
		{
			base.OnStoreChanged ();

			AppManager.Events.FirePresentationsChanged ();
		}
	}

	public class Sessions : Store<Session>
	{
		public Sessions ()
			: base(new FolioSource())
		{
		}

		public Session GetById(int id)
		{
			return (GetAll ().Where(p => p.ID == id)).FirstOrDefault();
		}

		protected override void OnStoreChanged ()
		{
			base.OnStoreChanged ();
		}
	}


	public class Users : Store<User>
	{
		public Users ()
			: base (new FolioSource ())
		{
		}

		public User GetById (int id)
		{
			return (GetAll ().Where (p => p.ID == id)).FirstOrDefault ();
		}

		protected override void OnStoreChanged ()
		{
			base.OnStoreChanged ();
		}
	}
}
