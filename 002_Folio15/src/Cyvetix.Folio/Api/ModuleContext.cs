using System;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module context: the module shown by a module view controller.
    /// </summary>
    public class ModuleContext : IDisposable
    {
        public ModuleContext (Module module, ModuleViewController controller)
        {
            Module = module;
        }

        public Module Module { get; private set; }

        /// <summary>
        /// Gets a value indicating whether items of this module can be clipped to a presentation:
        /// presentations are enabled and the module is not itself a presentation.
        /// </summary>
        public bool IsClippingAvailable
        {
            get
            {
                // A null module or a presentation module gives false before the shell's
                // presentation settings are read.
                return Module != null && !(Module is PresentationModule) && AppManager.Content.Shell.PresentationSettings.Enabled;
            }
        }

        public void Dispose ()
        {
            // After Dispose, Module is null and IsClippingAvailable reads false.
            Module = null;
        }
    }
}
