/*
 * Registers the specials module under type "va-specials", named "Special" and "Specials". View
 * controllers come from the constructor's callback, and item data from SpecialsRepository.
 * Presentation modules take the same controller path.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class SpecialsDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public SpecialsDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-specials"; } }
        public override string Name { get { return "Special"; } }
        public override string NamePlural { get { return "Specials"; } }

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
            return new SpecialsRepository();
        }
    }
}
