using System.Collections.Generic;

using Cymetra;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module item: one entry of a module (or the shell, a section, a theme), as parsed from package content.
    /// </summary>
    public class ModuleItem : Disposable
    {
        /// <summary>
        /// The options of the item.
        /// </summary>
        public OptionsList Options = new OptionsList ();

        /// <summary>
        /// Tags, Buttons and Hotspots are created here and have private setters, so they are never
        /// null and parsers fill them in place.
        /// </summary>
        public ModuleItem ()
        {
            Tags = new TagsList ();
            Buttons = new List<CommandButton> ();
            Hotspots = new List<CommandHotspot> ();
        }

        public string Id { get; set; }

        public string Key { get; set; }

        public string ModuleId { get; set; }

        public string PackageId { get; set; }

        public string ModuleType { get; set; }

        public string Description { get; set; }

        public string ThumbPath { get; set; }

        public TagsList Tags { get; private set; }

        public List<CommandButton> Buttons { get; private set; }

        public List<CommandHotspot> Hotspots { get; private set; }

        /// <summary>
        /// Gets the path of an image of the item; the thumbnail is the only image a plain item has.
        /// </summary>
        /// <returns>The image path.</returns>
        /// <param name="type">Type.</param>
        /// <param name="position">Position (page) within the item.</param>
        public virtual string GetImagePath (ImagePathType type, string position = "")
        {
            // Type and position are ignored; an item whose ThumbPath was never set gives null.
            return ThumbPath;
        }

        /// <summary>
        /// Prepares the item to be clipped as a slide at the given position; items with pages or graphics override this.
        /// </summary>
        /// <param name="position">Position.</param>
        public virtual void PrepareAsSlide (string position)
        {
        }
    }
}
