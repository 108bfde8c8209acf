using System.Collections.Generic;
using System.IO;

using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Kiosk image: one screensaver image of the kiosk mode.
    /// </summary>
    public class KioskImage
    {
        public string FullPath { get; set; }

        /// <summary>
        /// The options of the image.
        /// </summary>
        public OptionsList Options = new OptionsList ();
    }

    /// <summary>
    /// Kiosk settings from the shell's &lt;kiosk&gt; element.
    /// </summary>
    public class KioskSettings
    {
        /// <summary>
        /// The kiosk options.
        /// </summary>
        public OptionsList Options = new OptionsList ();

        public List<KioskImage> Images { get; private set; }

        public KioskSettings ()
        {
            Images = new List<KioskImage> ();
        }

        /// <summary>
        /// Called once the shell is loaded: drops the images whose file is missing and, when the kiosk
        /// names no images, shows the images of the shell's sections.
        /// </summary>
        /// <param name="shell">Shell.</param>
        /// <param name="diagnostics">Diagnostics.</param>
        public void PostLoad (Shell shell, Diagnostics diagnostics)
        {
            // Images with an empty path or no file on disk are removed, and the count removed is
            // reported.
            var missing = Images.RemoveAll (i => string.IsNullOrEmpty (i.FullPath) || !File.Exists (i.FullPath));
            if (missing > 0)
            {
                diagnostics.WriteWarning ("{0} kiosk images are missing", missing);
            }

            // The fallback also applies when every named image was missing.
            if (Images.Count == 0)
            {
                foreach (var section in shell.Sections)
                {
                    if (!string.IsNullOrEmpty (section.ImagePath))
                    {
                        // Section images are not checked for a file on disk, and they get empty
                        // options.
                        Images.Add (new KioskImage { FullPath = section.ImagePath });
                    }
                }
            }

            diagnostics.WriteInfo ("{0} kiosk images", Images.Count);
        }
    }
}
