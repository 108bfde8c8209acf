using Android.App;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module view controller for a module whose type has no definition or no view controller of its own:
    /// it shows the module's title.
    /// </summary>
    [Activity (Label = "Module")]
    public class GenericModuleViewController : ModuleViewController
    {
        public GenericModuleViewController () : base ()
        {
        }

        public GenericModuleViewController (Module module) : base (module)
        {
        }

        /// <summary>
        /// The generic view has no items to load, unload or push; it shows only the module's title.
        /// </summary>
        public override void OnLoadItems ()
        {
        }

        public override void OnUnloadItems ()
        {
        }

        public override void OnUpdateTitle ()
        {
            // The title is taken from the module on every update.
            Title = ModuleTitle;
        }

        public override void OnPushItem (object navContext, int itemIndex, bool animate)
        {
        }
    }
}
