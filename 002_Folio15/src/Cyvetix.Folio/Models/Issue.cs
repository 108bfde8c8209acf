/*
 * An issue module item backed by a page Collection, which it owns and disposes. Image paths are
 * resolved by finding the page whose Id equals the position string and mapping the requested path
 * type to that page's image type, with the base item as fallback. Page lookups map a page back to
 * the module item carried in its Data, or to the issue itself. PinItem values point at a slide's
 * presentation item, an embedded item, or this issue at the page's Id.
 */
using System.Linq;
using Cyvetix.Folio.Api;
using Cymetra.Viewer;
using Cymetra.Assets;

namespace Cyvetix.Folio.Models
{
	public class Issue : ModuleItem
	{
        public Issue() { }

		public Collection Collection { get; set; }

        public PinItemContext PinItemContext { get; set; }

        public int SelectedIndex { get; set; }

        public bool IsClippableDocument { get; set; }

        public bool IsClippableAllDocument { get; set; }

	    /// <summary>
	    /// Disposes the owned collection before the base item runs its own disposal.
	    /// </summary>
	    protected override void Dispose(bool disposing)
	    {
            if (disposing)
            {
                if (Collection != null)
                    Collection.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Example: type Full with a position equal to a page Id returns that page's Full image,
        /// and any other unlisted type also falls to Full. Without a collection or a matching page,
        /// the base implementation decides.
        /// </summary>
        public override string GetImagePath(ImagePathType type, string position)
        {
            if (Collection != null)
            {
                var page = Collection.Pages.Where(p => p.Id == position).FirstOrDefault();

                if (page != null)
                {
                    if (type == ImagePathType.Source)
                        return page.GetImagePath(PageImageType.Src);
                    else if (type == ImagePathType.Full)
                        return page.GetImagePath(PageImageType.Full);
                    else if (type == ImagePathType.Progressive)
                        return page.GetImagePath(PageImageType.Prog);

                    return page.GetImagePath(PageImageType.Full);
                }
            }

            return base.GetImagePath(type, position);
        }

        public ModuleItem GetModuleItem(IAssetPage page)
        {
            if (page == null)
                return this;

            // A page with no match in the collection reaches the Page overload as null and yields
            // this issue; Collection must be non-null here.
            return GetModuleItem(Collection.Pages.Where(p => p.Id == page.Id).FirstOrDefault());
        }

        public ModuleItem GetModuleItem(Page page)
        {
            if (page == null)
                return this;

		    ModuleItem item = page.Data as ModuleItem;

            if (item != null)
                return item;

            return this;
        }

        public PinItem GetPinItem(IAssetPage page)
        {
            return GetPinItem(Collection.Pages.Where(p => p.Id == page.Id).FirstOrDefault());
        }

        /// <summary>
        /// Slide pages are checked first, so a SlidePage pins its presentation item at that item's
        /// Position even when Data also holds a module item; page must not be null, since Data is
        /// read before any check.
        /// </summary>
        public PinItem GetPinItem(Page page)
        {
            SlidePage slidePage = page as SlidePage;
            ModuleItem item = page.Data as ModuleItem;

            if (slidePage != null)
                return new PinItem(slidePage.PresentationItem, slidePage.PresentationItem.Position);

            if (item != null)
                return new PinItem(item, "");

            return new PinItem(this, page.Id);
        }
    }
}
