/*
 * Exposes the shell's help, which can be a module named by the "help-module" option or an image
 * from the "help-image" option. The existence of a help module and the section built around it are
 * cached, and both caches are cleared whenever packages change.
 */
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cymetra;
using Cymetra.UI;

namespace Cyvetix.Folio
{
    /// <summary>
    /// Provides access to the help content of the current shell.
    /// </summary>
    public class HelpManager
    {
        private Section _helpSection;
        /// <summary>
        /// Null means not yet computed; PackagesChanged resets it to null.
        /// </summary>
        private bool? _hasHelpSection;

        public HelpManager()
        {
            // package handles storage, clean cache
            AppManager.Events.PackagesChanged += HandlePackagesChanged;
        }

        private void HandlePackagesChanged (object sender, System.EventArgs e)
        {
            _hasHelpSection = null;
            _helpSection = null;
        }

        public bool HasHelp
        {
            get
            {
                // True when either kind of help is available.
                return HasHelpSection || HasHelpPopup;
            }
        }

        public bool HasHelpSection
        {
            get
            {
                // cache
                if (_hasHelpSection == null)
                {
                    var moduleId = AppManager.Content.Shell.Options.GetAsString("help-module", "");
                    var hasModule = AppManager.Content.Shell.Modules.Find(moduleId) != null;

                    _hasHelpSection = hasModule;
                }

                return _hasHelpSection.Value;
            }
        }

        public bool HasHelpPopup
        {
            get
            {
                // Not cached: read from the current shell's options on every call.
                return !string.IsNullOrWhiteSpace(AppManager.Content.Shell.Options.GetAsFile("help-image", ""));
            }
        }

        /// <summary>
        /// Returns null when there is no help module. Otherwise it builds, once per package change,
        /// a section holding only that module and the current theme's full-background images.
        /// </summary>
        public Section GetHelpSection()
        {
            if (!HasHelpSection)
                return null;

            if (_helpSection == null)
            {
                var moduleId = AppManager.Content.Shell.Options.GetAsString("help-module", "");
                var mod = AppManager.Content.Shell.Modules.Find(moduleId);
                if (mod != null)
                {
                    _helpSection = new Section();
                    _helpSection.Title = mod.Title;
                    _helpSection.Modules.Add(mod);
                    // clone background??
                    _helpSection.Options.SetAsFile("background-image-landscape", AppManager.Content.Shell.CurrentTheme.BackgroundFull.ImageLandscapePath);
                    _helpSection.Options.SetAsFile("background-image-portrait", AppManager.Content.Shell.CurrentTheme.BackgroundFull.ImagePortraitPath);
                }
            }

            return _helpSection;
        }

        public void ShowHelpPopup()
        {
            // A 600 by 534 rectangle centred on the device: on a 1024 by 768 screen, X is 212 and
            // Y is 117. Only its size is passed to Open.
            var rect = new Rectangle(0, 0, 600, 534);
            rect.X = (Device.Bounds.Width - rect.Width) / 2.0f;
            rect.Y = (Device.Bounds.Height - rect.Height) / 2.0f;

            var p = new Cymetra.UI.Popup();
            System.Type dialogType = null;
            p.Open(dialogType, PopupStyle.Modal, rect.Size);
        }
    }
}
