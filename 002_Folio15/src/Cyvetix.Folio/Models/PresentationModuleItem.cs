/*
 * Wraps an existing module item for use inside a presentation, copying its identifying fields and
 * thumbnail path and remembering a position string.
 */
using Cyvetix.Folio.Api;
using Cymetra.Viewer;

namespace Cyvetix.Folio.Models
{
    public class PresentationModuleItem : ModuleItem
    {
        public ModuleItem OriginalItem { get; private set; }
        public string Position;
        
        public PresentationModuleItem(ModuleItem item, string position, int order) : base()
        {
            OriginalItem = item;
            Position = position;

            ThumbPath = item.ThumbPath;
            
            ModuleId = item.ModuleId;
            ModuleType = item.ModuleType;
            Description = item.Description;
            PackageId = item.PackageId;
            Id = item.Id;
        }

        /// <summary>
        /// Delegates to the wrapped item with the stored position, ignoring the one passed in, so
        /// an issue item keeps resolving the same page.
        /// </summary>
        public override string GetImagePath(ImagePathType type, string position)
        {
            return OriginalItem.GetImagePath(type, this.Position);
        }
    }
}
