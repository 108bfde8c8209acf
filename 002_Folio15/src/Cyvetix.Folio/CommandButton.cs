/*
 * Describes a command-bar button whose settings can inherit from a named base button in
 * Reference.Buttons. FromReference builds a new button by walking the Base chain from the farthest
 * ancestor down, so nearer definitions override farther ones. The icon is resolved either from a
 * built-in icon type or from a file, with a shared default image otherwise.
 */
using Cyvetix.Folio.Api;
using Cymetra.UI;
using System.IO;
using System;

namespace Cyvetix.Folio
{
    public class CommandButton
    {
        //Used to get default image for the UIButton
        private static Image _defaultImage = null;

        public static CommandButton FromReference(CommandButton button)
        {
            var cb = new CommandButton();
            CopyPropertiesFromBase(button, ref cb);
            return cb;
        }

        /// <summary>
        /// Recurses into the base first, then copies only the source's non-blank strings. For a
        /// button with Base "b1" and Title "Save", all of b1's fields are copied and then Title
        /// becomes "Save". Ref travels with RefPath and Icon with IconPath, and Id and Base are
        /// never copied.
        /// </summary>
        private static void CopyPropertiesFromBase(CommandButton sourceButton, ref CommandButton destButton)
        {
            if (!string.IsNullOrWhiteSpace(sourceButton.Base))
            {
                var baseButton = Reference.Buttons.Find(sourceButton.Base);
                if (baseButton != null)
                    CopyPropertiesFromBase(baseButton, ref destButton);
            }
            if (!string.IsNullOrWhiteSpace(sourceButton.Title))
                destButton.Title = sourceButton.Title;
            if (!string.IsNullOrWhiteSpace(sourceButton.AssetId))
                destButton.AssetId = sourceButton.AssetId;
            if (!string.IsNullOrWhiteSpace(sourceButton.Align))
                destButton.Align = sourceButton.Align;
            if (!string.IsNullOrWhiteSpace(sourceButton.Ref))
            {
                destButton.Ref = sourceButton.Ref;
                destButton.RefPath = sourceButton.RefPath;
            }
            if (!string.IsNullOrWhiteSpace(sourceButton.Icon))
            {
                destButton.Icon = sourceButton.Icon;
                destButton.IconPath = sourceButton.IconPath;
            }

            // A bool has no blank state, so InKiosk is always overwritten and the value from the
            // button nearest the source wins.
            destButton.InKiosk = sourceButton.InKiosk;
        }


        public string Id { get; set; }
        public string Title { get; set; }
        public string AssetId { get; set; }
        public string Icon { get; set; }
        public string IconPath { get; set; }
        public string Ref { get; set; }
        public string RefPath { get; set; }
        public string Align { get; set; }
        public string Base { get; set; }

        public bool InKiosk { get; set; }

        public Cymetra.UI.Image IconImage
        {
            get
            {
                // The prefix test ignores case. For "icon.HomeInverse", the text after the
                // five-character prefix is parsed as an IconType name, also ignoring case.
                if (Icon.ToLower().StartsWith("icon."))
                {
                    if (Icon.Length >= 6)
                    {
                        string iconType = Icon.Substring(5);
                        // An unknown name makes Enum.Parse throw; the exception is swallowed and
                        // the default image is returned.
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(iconType))
                                return Cymetra.UI.Image.FromIconType((IconType)Enum.Parse(typeof(IconType), iconType, true));
                        }
                        catch (Exception ex) { }
                    }
                }
                else
                {
                    // Backslashes become forward slashes before the icon is combined with
                    // IconPath; a file that does not exist falls through to the default image.
                    var path = Path.Combine(IconPath, Icon.Replace(@"\", "/"));
                    if (File.Exists(path))
                        return Cymetra.UI.Image.FromFile(path);
                }

                return DefaultImage;
            }
        }

        public static Cymetra.UI.Image DefaultImage
        {
            get
            {
                // Created on first use and then shared by every button.
                if (_defaultImage == null)
                    _defaultImage = Cymetra.UI.Image.FromIconType(IconType.HomeInverse);

                return _defaultImage;
            }
        }

        public bool AlignToRight
        {
            get
            {
                // The comparison ignores case, so "Right" also aligns right.
                if (this.Align.ToLower() == "right")
                    return true;

                return false;
            }
        }

        public bool CanShow
        {
            get
            {
                // Outside kiosk mode every button shows; in kiosk mode only buttons with InKiosk
                // set are shown.
                return (KioskManager.InKioskMode == false || this.InKiosk);
            }
        }


        /// <summary>
        /// Strings start empty rather than null, so the IsNullOrWhiteSpace and ToLower calls
        /// elsewhere always have a value. InKiosk defaults to true, so new buttons show in kiosk
        /// mode.
        /// </summary>
        public CommandButton()
        {
            Id = "";
            Title = "";
            AssetId = "";
            Icon = "";
            IconPath = "";
            Ref = "";
            RefPath = "";
            Align = "";
            Base = "";
            InKiosk = true;
        }

        public override string ToString()
        {
            return string.Format("[CommandButton: Id={0}, Title={1}, AssetId={2}, Icon={3}, Ref={4}, Align={5}, Base={6}, InKiosk={7}]", Id, Title, AssetId, Icon, Ref, Align, Base, InKiosk);
        }
    }
}
