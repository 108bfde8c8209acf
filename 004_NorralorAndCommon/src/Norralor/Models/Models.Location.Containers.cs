/*
 * Holds the app's locations and which one is current, saving the choice as both index and numeric
 * id through Cymetra.Settings. The constructor restores the saved index, or -1, so Current is null
 * until an index is set unless exactly one location exists. SetCurrentLocation does the full
 * switch: it saves the choice, writes the id to shared preferences, posts to a log URL, clears the
 * punchcard cache and reloads module items. SilentSetCurrentLocation only saves the choice, and
 * SetIndexByID only moves the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Android.Locations;
using Norralor.Services;
using System.Net;
using Android.Content;
using Android.Preferences;
using Norralor;

namespace Norralor.Models {
    public class Locations {
        private int _currentIndex;
        private Context m_context;

        public List<Location> All { get; set; }

        public void Clear()
        {
            this.All.Clear();
        }

        /// <summary>
        /// With exactly one location the index is pinned to 0, so it is current even when nothing
        /// was saved.
        /// </summary>
        public Location Current { get {
                if (this.All.Count == 1) { _currentIndex = 0; }

                if (_currentIndex < 0 || _currentIndex >= this.All.Count) return null;
                return this.All[_currentIndex];
            } }

        /// <summary>
        /// Returns false with no changes for an out-of-range index or the index already current.
        /// </summary>
        public bool SilentSetCurrentLocation(int index) {
            if (index < 0 || index >= this.All.Count || index == _currentIndex) return false;

            Android.Util.Log.Debug("Vanity", "SilentSetCurrentLocation setting location to " + index);

            _currentIndex = index;
            Cymetra.Settings.SetInt("SavedLocation", index);
            // Id must parse as an int, e.g. "12" stores 12; a non-numeric Id throws here after the
            // index has already changed.
            Cymetra.Settings.SetInt("SavedLocationID", int.Parse(this.All[index].Id));

            return true;
        }

		/// <summary>
		/// Compares against iID's string form, so Id "007" does not match 7; with no match the
		/// index stays as it was, and nothing is saved either way.
		/// </summary>
		public void SetIndexByID(int iID) {
			int c = 0;

			foreach(Location l in All) {
				if(l.Id.Equals(iID.ToString())) {
					_currentIndex = c;
                    break;
				}
				c++;
			}
		}

        public bool SetCurrentLocation(int index, Context context) {
            if (index < 0 || index >= this.All.Count || (index == _currentIndex && index != 0)) return false; // changed to support first launch defaulting to zero.

			Android.Util.Log.Debug("Vanity", "Setting location to index " + index);

            _currentIndex = index;
            Cymetra.Settings.SetInt("SavedLocation", index);
            Cymetra.Settings.SetInt("SavedLocationID", int.Parse(this.All[_currentIndex].Id));

            var prefs = PreferenceManager.GetDefaultSharedPreferences(global::Cymetra.App.Current);
            var prefEditor = prefs.Edit();
            prefEditor.PutString("LocationID", this.All[_currentIndex].Id);
            prefEditor.Commit();

            // Any failure building the URL or starting the upload is swallowed so the switch
            // continues; the upload is not awaited.
            try {
                string sURL = Factory.TLSDirectLogURL(context);
                if (!string.IsNullOrEmpty(sURL)) {
                    var webClient = new WebClient();
                    webClient.UploadStringAsync(new Uri(sURL), "");
                }
            } catch (Exception) {

            }

            Factory.CreatePunchcardService().ClearCache();

            Cyvetix.Folio.AppManager.Content.ReloadModuleItems();

            return true;
        }

        /// <summary>
        /// The callback gets false at once for an invalid or already current index, false if the
        /// user declines, and otherwise SetCurrentLocation's result.
        /// </summary>
        public void SetCurrentLocationWithPrompt(int index, Action<bool> callback, Context context) {
            if (index < 0 || index >= this.All.Count || index == _currentIndex) {
                if (callback != null) callback(false);
                return;
            }

            var loc = this.All[index];

            Cymetra.MessageBox.Confirm("Change Location", "Setting '" + loc.Title + "' as the current location for the app?", (ok) => {
                bool success = false;

                if (ok) {
                    success = this.SetCurrentLocation(index, context);
                    Cymetra.Settings.SetInt("SavedLocation", index);
                    Cymetra.Settings.SetInt("SavedLocationID", int.Parse(this.All[_currentIndex].Id));
                }

                if (callback != null) callback(success);
            });
        }

        public Location GetById(string id) {
            return this.All.Where(l => l.Id == id).FirstOrDefault();
        }

        public Location GetByBusinessID(string id) {
            return this.All.Where(l => l.DTOLocation.Equals(id)).FirstOrDefault();
        }

        public Locations() {
            _currentIndex = Cymetra.Settings.GetInt("SavedLocation", -1);
            this.All = new List<Location>();
        }

    }

}
