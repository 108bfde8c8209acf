/*
 * Adds app-wide context to every log event just before it is sent, then defers to the base post.
 * Unconfigured logging short-circuits the whole call. Otherwise the user, the source, version tags
 * and the geo IP are filled in. Events tagged as errors are forced synchronous and get an HTML
 * diagnostics block placed ahead of their own data. `GetUser` and `GetUserEmail` read the current
 * user from `AppManager`.
 */
using System;
using Cymetra.Loggr;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.Linq;

namespace Cyvetix.Folio
{
    public class LoggingEventWrapper : FluentEventBase<LoggingEventWrapper>
    {
        public override LoggingEventWrapper Post(bool Async)
        {
            // Returning without calling `base.Post` silently drops the event when either key is
            // blank.
            if (string.IsNullOrWhiteSpace(Cymetra.Loggr.Config.LogKey) || string.IsNullOrWhiteSpace(Cymetra.Loggr.Config.ApiKey)) { return this; } //skip when unconfigured

            // A user set by the caller is kept; only missing users are filled, and those are
            // lowercased.
            if (String.IsNullOrEmpty(Event.User))
                User(GetUser().ToLower());

            Source("and");
            // For version 1.2.3 this adds "maj1 min2 build3".
            AddTags("maj" + AppManager.Config.Version.Major.ToString() + " min" + AppManager.Config.Version.Minor.ToString() + " build" + AppManager.Config.Version.Build.ToString());
            GeoIP(Cymetra.Device.IP.ToString());

            if (Event.Tags.Contains("error"))
            {
                // Error events are sent synchronously whatever the caller requested.
                Async = false;

                string data = "";
                data += string.Format("<b>Device</b>: {0} on {1}<br>", Cymetra.Device.SoftwareVersion, Cymetra.Device.Version.ToString());
                data += string.Format("<b>Token</b>: {0}<br>", Cymetra.PushNotifications.CurrentDeviceToken);
                
                data += "<b>Config Settings:</b><br>";
                data += "Shell server: " + AppManager.Config.ShellPackageServer + "<br>";
                data += "Shell id: " + AppManager.Config.ShellPackageKey + "<br>";
                data += "Shell require wifi: " + (AppManager.Config.ShellRequiresWifi ? "true" : "false") + "<br>";
                data += "Shell auto update: " + (AppManager.Config.ShellAutoUpdate ? "true" : "false") + "<br>";
                data += "Shell auto update check server: " + (AppManager.Config.ShellAutoUpdateCheckServer ? "true" : "false") + "<br>";

                if (AppManager.Packages.CurrentMessageLog != null)
                {
                    // Skipped when there is no message log, since `ToArray` would fail on null.
                    data += "<b>Packager Messages:</b><br>" + string.Join("<br>", AppManager.Packages.CurrentMessageLog.ToArray()) + "<br>";
                }
                data += "<b>Content Diagnostics:</b><br>" + string.Join("<br>", AppManager.Content.Diagnostics.Items.Select(i => i.ToString()).ToArray()) + "<br>";
                data += "<b>Installed Packages:</b><br>" + string.Join("<br>", AppManager.Packages.Installed.Select(i => i.Id + " " + i.Version.ToString()).ToArray()) + "<br><br>";
                // The caller's own data ends up after the diagnostics block.
                data += Event.Data;

                // The data type is switched to HTML because the block uses `<b>` and `<br>`
                // markup.
                DataType(Cymetra.Loggr.DataType.HTML);
                Data(data);
            }
            return base.Post(Async);
        }
        /// <summary>
        /// Falls back from username to email to the literal "unknown", so `Post` always has a
        /// non-empty value to lowercase.
        /// </summary>
        public static string GetUser()
        {
            string user = AppManager.Users.CurrentUser.UserName;
            if (String.IsNullOrEmpty(user))
            {
                user = GetUserEmail();
                if (String.IsNullOrEmpty(user))
                    user = "unknown";
            }
            return user;
        }
        public static string GetUserEmail()
        {
            return AppManager.Users.CurrentUser.GetValue("email");
        }
    }
}
