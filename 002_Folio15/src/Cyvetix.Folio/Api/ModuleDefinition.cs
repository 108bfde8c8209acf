namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module definition: what a module type is called, which view controller shows it and which repository reads its items.
    /// Registered with AppManager.Modules by the app controller.
    /// </summary>
    public abstract class ModuleDefinition
    {
        public abstract string Type { get; }

        public abstract string Name { get; }

        public abstract string NamePlural { get; }

        /// <summary>
        /// May return null; CreateFromModule then uses a GenericModuleViewController instead.
        /// </summary>
        public abstract ModuleViewController LoadViewController (Module module);

        public abstract ModuleViewController LoadPresentationViewController (PresentationModule module);

        public abstract ModuleItemRepository LoadItemRepository ();
    }
}
