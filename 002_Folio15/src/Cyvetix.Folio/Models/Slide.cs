/*
 * Module item for a single slide image whose stored path answers every image path request.
 */
using Cyvetix.Folio.Api;
using Cymetra.UI;

namespace Cyvetix.Folio.Models
{
	public class Slide : ModuleItem
	{
        /// <summary>
        /// Shared mutable statics, so any change affects every user of these sizes.
        /// </summary>
        public static Size ThumbnailSize = new Size(370, 240);
        public static Size ThumbnailSizeCached = new Size(320, 230);

        public Slide()
        {
        }

        public string ImagePath { get; set; }

        public override string GetImagePath(ImagePathType type, string position)
        {
            return this.ImagePath;
        }
	}
}
