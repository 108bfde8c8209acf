/*
 * Registers the "va-images" module type. Its view controllers come from the factory callback that
 * the app passes in, and its items come from ImagesRepository.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class ImagesDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public ImagesDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            // The callback must not be null; it is called once for every view requested.
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-images"; } }
        public override string Name { get { return "Image"; } }
        public override string NamePlural { get { return "Images"; } }

        public override ModuleViewController LoadViewController(Module module)
        {
            return _controllerCallback(module);
        }

        /// <summary>
        /// A presentation module gets the same controller as an ordinary module.
        /// </summary>
        public override ModuleViewController LoadPresentationViewController(PresentationModule module) {
            return LoadViewController(module);
        }

        public override ModuleItemRepository LoadItemRepository()
        {
            return new ImagesRepository();
        }
    }
}
