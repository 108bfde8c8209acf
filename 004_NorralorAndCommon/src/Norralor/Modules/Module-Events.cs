/*
 * Registers the "va-events" module type. Its view controllers come from the factory callback that
 * the app passes in, and its items come from EventsRepository.
 */
using System;
using Cyvetix.Folio.Api;
using Norralor.Repositories;

namespace Norralor.Modules
{
    public class EventsDefinition : ModuleDefinition
    {
        private Func<Module, ModuleViewController> _controllerCallback;

        public EventsDefinition(Func<Module, ModuleViewController> controllerCallback)
        {
            // The callback must not be null; it is called once for every view requested.
            _controllerCallback = controllerCallback;
        }
        public override string Type { get { return "va-events"; } }
        public override string Name { get { return "Event"; } }
        public override string NamePlural { get { return "Events"; } }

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
            return new EventsRepository();
        }
    }
}
