/*
 * Registers the "va-lists" module type. Its view controllers come from the factory callback that
 * the app passes in, and its items come from ListsRepository.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class ListsDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public ListsDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            // The callback must not be null; it is called once for every view requested.
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-lists"; } }
        public override string Name { get { return "List"; } }
        public override string NamePlural { get { return "Lists"; } }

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
            return new ListsRepository();
        }
    }
}
