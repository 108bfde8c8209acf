using System.IO;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
    /// <summary>
    /// A slide made on the device (CustomSlideState) as a presentation item: module "custom", type "slides",
    /// the item id is the state's id and the package id the path of its rendered image.
    /// </summary>
    public class CustomSlide : ModuleItem
    {
        public CustomSlide()
        {
        }

        /// <summary>
        /// Copied from the state only; the slide cannot change it afterwards.
        /// </summary>
        public bool CanEdit { get; private set; }

        public static CustomSlide FromState(CustomSlideState state)
        {
            var slide = new CustomSlide();
            slide.Id = state.Id;
            slide.ModuleId = "custom";
            slide.ModuleType = "slides";
            slide.PackageId = state.GeneratedImagePath;
            slide.ThumbPath = state.GeneratedImagePath;
            slide.Description = state.Title;
            slide.CanEdit = state.CanEdit;
            return slide;
        }

        public PresentationItem AsPresentationItem()
        {
            var item = new PresentationItem();
            item.ModuleType = this.ModuleType;
            item.ModuleId = this.ModuleId;
            item.PackageId = this.PackageId;
            item.ModuleItemId = this.Id;
            item.ModuleItemKey = this.Key;
            item.Description = this.Description;
            item.IsSlide = true;
            return item;
        }

        public override string GetImagePath(ImagePathType type, string position)
        {
            // Every image type and position resolve to the one rendered slide image.
            return this.PackageId;
        }

        /// <summary>
        /// The custom slide a presentation item stands for, null when it is not a custom slide or its files are gone
        /// </summary>
        public static ModuleItem ResolvePresentationItem(PresentationItem item)
        {
            // Only items of the "custom" module are looked up on disk.
            if (item.ModuleId != "custom")
                return null;

            var state = CustomSlideState.FromId(item.ModuleItemId);
            // A missing spec.xml makes FromId return null, so deleted slides resolve to null.
            if (state == null)
                return null;

            return FromState(state);
        }

        /// <summary>
        /// A custom slide is clipped as a copy with files of its own, as deleting a presentation deletes its slides' files
        /// </summary>
        public static ModuleItem ProcessItemForClipping(ModuleItem item)
        {
            var slide = item as CustomSlide;
            if (slide == null)
                return item;

            var source = CustomSlideState.FromId(slide.Id);
            // The copy gets a fresh GUID, so its folder and files never clash with the source's.
            var state = CustomSlideState.NewState();

            // File.Copy needs the target folder to exist.
            Directory.CreateDirectory(state.FolderPath);
            File.Copy(source.SpecPath, state.SpecPath);
            File.Copy(source.GeneratedImagePath, state.GeneratedImagePath);

            // The background is optional; spec and rendered image are copied unconditionally.
            if (File.Exists(source.BackgroundImagePath))
                File.Copy(source.BackgroundImagePath, state.BackgroundImagePath);

            // Read back from disk so the copy's fields come from its own copied spec.xml.
            return FromState(CustomSlideState.FromId(state.Id));
        }
    }
}
