/*
 * Registers the services module under type "va-services". View controllers come from the callback
 * passed to the constructor, and item data from ServicesRepository. Presentation modules go
 * through LoadViewController too, so one callback serves both kinds.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class ServicesDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public ServicesDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-services"; } }
        public override string Name { get { return "Services"; } }
        public override string NamePlural { get { return "Services"; } }

        public override ModuleViewController LoadViewController(Module module)
        {
            return _controllerCallback(module);
        }

        public override ModuleViewController LoadPresentationViewController(PresentationModule module) {
            return LoadViewController(module);
        }

        public override ModuleItemRepository LoadItemRepository()
        {
            // A new repository is created on every call; none is kept here.
            return new ServicesRepository();
        }
    }
}
