/*
 * Keeps a registry from module type strings to `ModuleDefinition`s and turns presentation
 * references into module items. Lookups on null or unknown types return null or the generic names
 * "Item" and "Items". `ResolvePresentationItem` tries custom slides first, then the shell modules
 * by module id, then by package plus module id. When nothing is found and `createIfNotFound` is
 * set, it builds a placeholder that carries the requested ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Common;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio
{
    public class ModuleManager
    {
        private Dictionary<String, ModuleDefinition> _definitions;

        public ModuleManager()
        {
            _definitions = new Dictionary<string, ModuleDefinition>();
        }
        public void Init()
        {
            AppManager.UI.GetUIController<Controllers.AppController>(UIControllerType.AppController).OnLoadModuleDefinitions();
        }

        public void Add(String type, ModuleDefinition definition)
        {
            // `Dictionary.Add` throws on a duplicate or null type, so each type can be registered
            // once.
            _definitions.Add(type, definition);
        }
        public ModuleDefinition Find(String type)
        {
            // The null check is required because `ContainsKey` throws on a null key.
            if (type != null && _definitions.ContainsKey(type))
                return _definitions[type];
            return null;
        }
        public string FindName(String type)
        {
            if (type != null && _definitions.ContainsKey(type))
                return _definitions[type].Name;
            return "Item";
        }
        public string FindNamePlural(String type)
        {
            if (type != null && _definitions.ContainsKey(type))
                return _definitions[type].NamePlural;
            return "Items";
        }

        public ModuleItem ResolvePresentationItem(PresentationItem presentationItem, bool createIfNotFound = true)
        {
            HashedList<Module> modules = AppManager.Content.Shell.Modules;
            ModuleItem moduleItem = null;

            // A custom slide match wins over every module lookup.
            moduleItem = CustomSlide.ResolvePresentationItem(presentationItem);
            if (moduleItem != null)
            {
                return moduleItem;
            }
            
            // Without both a module id and a module type, no lookup is attempted and only the
            // placeholder path remains.
            if (presentationItem.ModuleId != null && presentationItem.ModuleType != null)
            {
                //try to resolve within current package setup first
                Module module = modules.Find(presentationItem.ModuleId);
                if (module != null)
                    moduleItem = module.Items.Where(mi => mi.ModuleType == presentationItem.ModuleType && mi.Id == presentationItem.ModuleItemId).FirstOrDefault();

                //then try to resolve by full package reference
                if (moduleItem == null || (moduleItem != null && moduleItem.PackageId != presentationItem.PackageId))
                {
                    module = modules.Where(mm => mm.PackageId == presentationItem.PackageId && mm.Id == presentationItem.ModuleId).FirstOrDefault();
                    if (module != null)
                        moduleItem = module.Items.Where(mi => mi.ModuleType == presentationItem.ModuleType && mi.Id == presentationItem.ModuleItemId).FirstOrDefault();
                }
            }

            if (moduleItem == null)
            {
                if (createIfNotFound)
                {
                    var moduleDefinition = AppManager.Modules.Find(presentationItem.ModuleType);
                    if (moduleDefinition != null)
                    {
                        // Starts from the definition's default item; the identifying fields are
                        // overwritten below.
                        moduleItem = moduleDefinition.LoadItemRepository().GetDefaultItem();
                        moduleItem.Description = string.Format("Missing item, requires package {0}", presentationItem.PackageId);
                    }
                    else
                    {
                        moduleItem = new ModuleItem();
                        moduleItem.Description = "Missing content";
                    }
                    // The placeholder takes the requested ids, so it still identifies the missing
                    // content.
                    moduleItem.Id = presentationItem.ModuleItemId;
                    moduleItem.ModuleId = presentationItem.ModuleId;
                    moduleItem.PackageId = presentationItem.PackageId;
                    moduleItem.ModuleType = presentationItem.ModuleType;
                }
            }
            // Null is returned only when nothing matched and `createIfNotFound` was false.
            return moduleItem;
        }
    }
}
