/*
 * Keeps one punch-count cache per module and fills it by asking the punchcard service for the
 * signed-in user's counts on every punchcard item in that module. ForModule hands out the shared
 * cache for a module id, and the DataCache base decides when FillCache runs. FillCache writes each
 * returned count and status back onto the Punchcard items themselves, so screens read card state
 * from the items. IsValid records whether the last fetch succeeded, and a forced Update clears it
 * until FillCache sets it again.
 */
using Cymetra.Caching;
using Cyvetix.Folio;
using Norralor.Models;
using Norralor.Services;
using Android.App;
using Android.Content;
using System;
using Norralor;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;

namespace Norralor.Data
{
    public static class PunchcardPunches
    {

        /// <summary>
        /// Created on the first ForModule call and never emptied, so each module id keeps the same
        /// cache object for the rest of the process.
        /// </summary>
        private static Dictionary<String, PunchcardPunchesCache> _cache;

        public static PunchcardPunchesCache ForModule(String moduleId)
        {

            if (_cache == null)
            {
                _cache = new Dictionary<string, PunchcardPunchesCache>();
            }

            if (!_cache.ContainsKey(moduleId))
            {
                _cache.Add(moduleId, new PunchcardPunchesCache(moduleId));
            }

            return _cache[moduleId];

        }
    }

    public class PunchcardPunchesCache : DataCache<List<PunchCount>>
    {
        private string _moduleId;
        
        public Boolean IsValid { get; private set; }

        public bool IgnoreNoEmail { get; set; }

        /// <summary>
        /// Forces a refresh and tells callback whether IsValid changed. For example, if IsValid was
        /// false, the refresh reports true and the service had no error, the callback gets true. If
        /// IsValid was already true and stays true, it gets false.
        /// </summary>
        public void HandleInternetChange(Action<bool> callback) 
        {
            bool startingIsValid = IsValid;
            if (Cymetra.Network.Availability.HasInternet) {
                Cymetra.Threading.Sleep(1000);
            }
            base.Update(true, refreshed => 
            {
                bool isChanged = false;
                if (startingIsValid != IsValid && refreshed) {
                    isChanged = true;
                }
                if (callback != null) callback(isChanged);
            });
        }
        
        public PunchcardPunchesCache(String moduleId) : base(true, 45)
        {
            IgnoreNoEmail = false;
            _moduleId = moduleId;
        }

        /// <summary>
        /// A user counts as authenticated only when one is signed in and has an "email" value.
        /// </summary>
        protected override bool IsAuthenticated
        {
            get { return AppManager.Users.CurrentUser != null && AppManager.Users.CurrentUser.HasValue("email"); }
        }

        /// <summary>
        /// A forced reload drops IsValid to false first, so the data reads as unconfirmed until
        /// FillCache sets it from the new service result.
        /// </summary>
        public override void Update(bool forceReload, Action<bool> callback, DataCacheOptions options)
        {
            if (forceReload)
            {
                IsValid = false;
            }

            base.Update(forceReload, callback, options);
        }

        /// <summary>
        /// If the module id no longer resolves to a module, neither branch runs and callback is not
        /// invoked.
        /// </summary>
        protected override void FillCache(Action<List<PunchCount>> callback)
        {
            Module m = AppManager.Content.Shell.GetModule(_moduleId);
            if (m!= null)
            {
                Punchcard[] cards = m.GetTypedItems<Punchcard>().ToArray();

                if (UserManager.HasUserEmail)
                {
                    var svc = Factory.CreatePunchcardService();

                    svc.GetPunchCounts(
                        UserManager.UserEmail,
                        cards.Select(c => c.Id).ToArray(),
                        (results, sError) =>
                        {
                            // With IgnoreNoEmail set, the one error whose message reports a
                            // missing or invalid email still counts as valid.
                            this.IsValid = !svc.HasLastError;
                            if (IgnoreNoEmail && svc.HasLastError && svc.LastError.Message.Equals("Email address is not present or not valid"))
                            {
                                this.IsValid = true;
                            }
                            
                            foreach (Punchcard card in cards)
                            {
                                // Reset first so a card with no matching result shows zero
                                // punches; PunchStatus keeps its previous value in that case.
                                card.LastPunchCount = 0;
                                // Case-insensitive match, e.g. a result PunchId "AB12" updates the
                                // card with Id "ab12".
                                PunchCount count = results.Where(r => r.PunchId.ToLower() == card.Id.ToLower()).FirstOrDefault();
                                if (count != null)
                                {
                                    card.LastPunchCount = count.NumPunches;
                                    card.PunchStatus = count.PunchableStatus;
                                }
                            }
                            
                            callback(results);
                        });
                }
                else
                {
                    // Without a user email nothing is fetched; the cache counts as valid and
                    // receives null.
                    IsValid = true;
                    callback(null);
                }
            }
        }
    }
}
