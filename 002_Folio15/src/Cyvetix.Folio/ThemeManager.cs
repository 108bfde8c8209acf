/*
 * Chooses, persists and broadcasts the shell's active theme. Init subscribes HandleThemesChanged
 * to ThemesChanged. EnsureCurrentTheme needs a loaded Shell and prefers the saved "CurrentTheme"
 * setting over the shell's "theme" option. SetCurrentTheme resolves the id with fallbacks and
 * fires ThemesChanged, which the handler relays to the shell controller.
 */
using Cyvetix.Folio.Api;
using System;
using System.Linq;

namespace Cyvetix.Folio
{   
    public static class ThemeManager
    {
        public static void Init()
        {
            AppManager.Events.ThemesChanged += HandleThemesChanged;
        }

        public static void EnsureCurrentTheme()
        {
            if (AppManager.Content.Shell == null) throw new Exception("Attempting to set current theme, but Shell is null");

            // The shell option is used only as the default when the "CurrentTheme" setting is
            // absent.
            SetCurrentTheme(Cymetra.Settings.GetString("CurrentTheme", AppManager.Content.Shell.Options.GetAsString("theme", "")));
        }

        /// <summary>
        /// The id is resolved to an exact match, else the first theme, else a blank Theme. A change
        /// is reported when the result differs from the requested id or from the current theme. For
        /// example, if "dark" is requested but missing and the first theme is "light", then "light"
        /// is stored and the event fires even if "light" was already current.
        /// </summary>
        public static void SetCurrentTheme(string themeId)
        {
            Theme newTheme = null;
            bool didChange = false;
            
            var shell = AppManager.Content.Shell;

            string requestedThemeId = themeId;

            if (!string.IsNullOrEmpty(themeId))
            {
                newTheme = shell.Themes.Where(t => t.Id == themeId).FirstOrDefault();
            }

            if (newTheme == null)
            {
                newTheme = shell.Themes.FirstOrDefault();
            }

            if (newTheme != null)
            {
                if (newTheme.Id != requestedThemeId || shell.CurrentTheme != newTheme)
                {
                    shell.CurrentTheme = newTheme;
                    didChange = true;
                }
            }
            else
            {
                // With no themes at all, a blank Theme is used and its Id is what gets saved.
                shell.CurrentTheme = new Theme();
                didChange = true;
            }

            if (didChange)
            {
                Cymetra.Settings.SetString("CurrentTheme", shell.CurrentTheme.Id);
                AppManager.Events.FireThemesChanged();
            }
        }

        static void HandleThemesChanged(object sender, EventArgs e)
        {
            // GetUIController creates a new ShellController instance on each call, and that new
            // instance receives the theme.
            var controller = AppManager.UI.GetUIController<Controllers.ShellController>(UIControllerType.ShellController);
            controller.OnThemeChanged(AppManager.Content.Shell.CurrentTheme);
        }
    }
}
