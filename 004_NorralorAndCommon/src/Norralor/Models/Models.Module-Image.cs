/*
 * An image module item with a group, a YouTube id, original width and height, and a Medium string.
 */
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    // B-198 Image item with YouTube property
    public class Image : ModuleItem
    {
        public string Group { get; set; }
        public string YouTubeId { get; set; }
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
        public string Medium { get; set; }

        public Image() : base()
        { }

    }
}
