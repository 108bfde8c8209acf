/*
 * Registers the URL module under type "va-url", named "URL" and "URLs". View controllers come from
 * the constructor's callback, and item data from UrlRepository. Presentation modules take the same
 * controller path.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class UrlDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public UrlDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-url"; } }
        public override string Name { get { return "URL"; } }
        public override string NamePlural { get { return "URLs"; } }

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
            return new UrlRepository();
        }
    }
}
