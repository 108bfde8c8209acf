/*
 * Gallery item whose image path depends on the requested type: thumbnail and progressive requests
 * get ThumbPath, and any other type gets the full ImagePath.
 */
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
    public class GalleryImage : ModuleItem
    {
        public GalleryImage()
        {
        }

        public string ImagePath { get; set; }

        public string Group { get; set; }

        public override string GetImagePath(ImagePathType type, string position = "")
        {
            if (type == ImagePathType.Thumbnail || type == ImagePathType.Progressive)
                return this.ThumbPath;

            return this.ImagePath;
        }
    }
}
