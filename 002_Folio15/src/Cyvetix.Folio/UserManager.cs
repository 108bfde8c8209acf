/*
 * Manages the single local User record and the user-editing controller. Initialize calls its
 * callback immediately when user settings are disabled. Otherwise it gets a UserController, shows
 * the summary tile only outside kiosk mode, subscribes to KioskModeChanged, and opens the editor
 * when the user is not yet initialized. CurrentUser returns the first stored user and creates an
 * empty one if none exists.
 */
using System;
using System.Linq;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Controllers;

namespace Cyvetix.Folio
{   
    public class UserManager
    {
        private UserController _userController = null;

        public UserManager()
        {
        }

        ~UserManager()
        {
            AppManager.Events.KioskModeChanged -= HandleKioskModeChanged;
        }

        public void Initialize(Action callback)
        {
            // The callback may be null and is then skipped.
            if (!AppManager.Content.Shell.UserSettings.Enabled)
            {
                if (callback != null) callback();
                return;
            }

            _userController = AppManager.UI.GetUIController<UserController>(UIControllerType.UserController);
            _userController.EnableSummaryTile(!KioskManager.InKioskMode);
            // Every call that gets this far adds another handler.
            AppManager.Events.KioskModeChanged += HandleKioskModeChanged;

            if (CurrentUser.IsInitialized)
            {
                if (callback != null) callback();
                return;
            }

            // Initialize passes true and EditUser passes false. The callback runs whether or not
            // the user saved.
            _userController.EditUser(CurrentUser, true, delegate(bool saved) {
                if (callback != null) callback();
            });
        }

        void HandleKioskModeChanged(object sender, EventArgs e)
        {
            // The controller is null when Initialize returned early or was never called, so this
            // check skips the update.
            if (_userController != null)
            {
                _userController.EnableSummaryTile(!KioskManager.InKioskMode);
            }
        }

        /// <summary>
        /// Each access opens a new Users store and returns a freshly loaded User. On an empty
        /// store, the first access inserts a blank User.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                using (var store = new Stores.Users())
                {
                    var user = store.GetAll().FirstOrDefault();

                    if (user == null) 
                    {                       
                        user = new User();
                        store.Add(user);
                    }

                    return user;
                }
            }
        }

        public static string UserEmail
        {
            // The static accessor goes through AppManager.Users, so each read loads the user
            // again.
            get { return AppManager.Users.CurrentUser.GetValue("email"); }
        }

        public static bool HasUserEmail
        {
            get { return AppManager.Users.CurrentUser.HasValue("email"); }
        }

        /// <summary>
        /// This requires Initialize to have reached the controller lookup; otherwise
        /// _userController is still null.
        /// </summary>
        public void EditUser(User user, Action<bool> callback)
        {
            _userController.EditUser(user, false, delegate(bool saved) {
                if (callback != null) callback(saved);
            });
        }
    }
}
