/*
 * Stores one slide made on the device as files in its own folder, Personal/slides/<id>, and maps
 * the options in spec.xml to typed properties. NewState gives a fresh id with nothing on disk yet,
 * while FromId rebuilds a state only when spec.xml exists. Save and SetGeneratedImage create the
 * folder before writing, and Delete removes the folder with everything in it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Cymetra.UI;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Models
{
    /// <summary>
    /// A slide made on the device. Each one keeps a folder "slides/&lt;id&gt;" in the data folder with its
    /// settings (spec.xml, options as in content.xml), the rendered slide (generated.jpg) and its background (bg.jpg).
    /// </summary>
    public class CustomSlideState
    {
        /// <summary>
        /// Cache behind BackgroundImage: filled by the setter or by loading on first read, and
        /// written out by Save.
        /// </summary>
        private Image _backgroundImage;

        private CustomSlideState(string id)
        {
            Id = id;
            // The folder is derived from the id alone, so FromId and Delete can rebuild the same
            // paths from nothing but an id.
            FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "slides", id);
            Title = "";
            Body = "";
            CanEdit = true;
            TextForeColor = Color.Clear;
        }

        public static CustomSlideState NewState()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the id works directly as a
            // folder name.
            return new CustomSlideState(Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The saved slide, or null when there is none with that id
        /// </summary>
        public static CustomSlideState FromId(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            var state = new CustomSlideState(id);
            // Without spec.xml there is no saved slide, so null is returned even if the folder
            // holds other files.
            if (!File.Exists(state.SpecPath))
                return null;

            var options = new OptionsList();
            // Each option element's key attribute and text become one entry, which matches the
            // options root that Save writes.
            foreach (var option in XDocument.Load(state.SpecPath).Root.Elements("option"))
                options.Set(option.Attribute("key").Value, option.Value);

            state.Title = options.GetAsString("title", "");
            state.Body = options.GetAsString("body", "");
            // Missing options fall back to the same defaults the constructor sets, so an older or
            // partial spec still loads.
            state.CanEdit = options.GetAsBool("can-edit", true);
            state.TextBackAlpha = options.GetAsFloat("text-back-alpha", 0f);
            state.TextForeColor = options.GetAsColor("text-fore-color", Color.Clear);
            return state;
        }

        public static void Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
                return;

            // A null or empty id, or a folder that is already gone, makes Delete do nothing;
            // otherwise the recursive delete removes the spec, the images and anything else in the
            // folder.
            var folder = new CustomSlideState(id).FolderPath;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public string Id { get; private set; }

        public string FolderPath { get; private set; }

        public string SpecPath
        {
            get { return Path.Combine(FolderPath, "spec.xml"); }
        }

        public string GeneratedImagePath
        {
            get { return Path.Combine(FolderPath, "generated.jpg"); }
        }

        public string BackgroundImagePath
        {
            get { return Path.Combine(FolderPath, "bg.jpg"); }
        }

        public string Title { get; set; }

        public string Body { get; set; }

        public bool CanEdit { get; set; }

        public float TextBackAlpha { get; set; }

        public Color TextForeColor { get; set; }

        public Image BackgroundImage
        {
            get
            {
                // The background is loaded from bg.jpg only once and then cached; it stays null
                // when that file does not exist.
                if (_backgroundImage == null && File.Exists(BackgroundImagePath))
                    _backgroundImage = Image.FromFile(BackgroundImagePath);
                return _backgroundImage;
            }
            set { _backgroundImage = value; }
        }

        public void SetGeneratedImage(Image image)
        {
            // A new state has no folder yet, so the folder is created before the image is written.
            Directory.CreateDirectory(FolderPath);
            image.SaveAsPng(GeneratedImagePath);
        }

        public void Save()
        {
            Directory.CreateDirectory(FolderPath);

            // Writes the options in the form FromId reads. The alpha uses the invariant culture,
            // so 0.5 is written as "0.5" whatever the device locale, and the color is written as
            // "#" plus its hex.
            new XElement("options",
                Option("title", Title),
                Option("body", Body),
                Option("can-edit", CanEdit ? "true" : "false"),
                Option("text-back-alpha", TextBackAlpha.ToString(CultureInfo.InvariantCulture)),
                Option("text-fore-color", "#" + TextForeColor.ToHex())).Save(SpecPath);

            // The background is written only when one was loaded or set; otherwise any existing
            // bg.jpg is left as it is.
            if (_backgroundImage != null)
                _backgroundImage.SaveAsPng(BackgroundImagePath);
        }

        private static XElement Option(string key, string value)
        {
            return new XElement("option", new XAttribute("key", key), value);
        }
    }
}
