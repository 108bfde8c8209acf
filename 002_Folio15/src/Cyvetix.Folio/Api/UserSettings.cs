/*
 * Holds the user options as plain data. UserSettings owns an enabled flag, forms settings and an
 * authentication block; that block has its own enabled flag, a URL, a success-match string and a
 * list of bypassed usernames.
 */
using System.Collections.Generic;

using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// UserSettingsAuthentication.
    /// </summary>
    public class UserSettingsAuthentication
    {
        public bool Enabled
        {
            get;
            set;
        }
        public List<string> BypassUsernames
        {
            get;
            private set;
        }
        public string Url
        {
            get;
            set;
        }
        public string SuccessContains
        {
            get;
            set;
        }

        /// <summary>
        /// BypassUsernames starts empty and, with its private setter, can be filled but not
        /// replaced. Url and SuccessContains stay null until they are set.
        /// </summary>
        public UserSettingsAuthentication ()
        {
            BypassUsernames = new List<string> ();
        }
    }
    /// <summary>
    /// UserSettings.
    /// </summary>
    public class UserSettings
    {
        public bool Enabled
        {
            get; set;
        }

        public UserSettingsAuthentication Authentication
        {
            get;
            private set;
        }

        public FormsSettings FormsSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts disabled and creates both child settings objects at once; their setters are
        /// private, so Authentication and FormsSettings are never null.
        /// </summary>
        public UserSettings()
        {
            Enabled = false;
            this.Authentication = new UserSettingsAuthentication ();
            this.FormsSettings = new FormsSettings ();
        }
    }
}
