/*
 * Registers the "va-punchcards" module type. Its view controllers come from the factory callback
 * that the app passes in, and its items come from PunchcardsRepository.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class PunchcardsDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public PunchcardsDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            // The callback must not be null; it is called once for every view requested.
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-punchcards"; } }
        public override string Name { get { return "Punch Card"; } }
        public override string NamePlural { get { return "Punch Cards"; } }

        public override ModuleViewController LoadViewController(Module module)
        {
            return _controllerCallback(module);
        }

        /// <summary>
        /// A presentation module gets the same controller as an ordinary module, with no separate
        /// presentation view.
        /// </summary>
        public override ModuleViewController LoadPresentationViewController(PresentationModule module) {
            return LoadViewController(module);
        }

        public override ModuleItemRepository LoadItemRepository()
        {
            return new PunchcardsRepository();
        }
    }
}
