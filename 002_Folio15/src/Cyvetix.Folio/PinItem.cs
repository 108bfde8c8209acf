/*
 * `PinItemContext` maps each `PinItemType` to a lowercased label and exposes a caller-set
 * `Resolver` callback. `PinItem` pairs a `ModuleItem` with a position string, which defaults to
 * empty.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio
{
    public class PinItemContext
    {
        private Dictionary<PinItemType, string> _types;
        public Action<PinItemType, List<PinItem>> Resolver { get; set; }

        public PinItemContext()
        {
            _types = new Dictionary<PinItemType, string>();
        }
        public void AddType(PinItemType type, string label)
        {
            // Removing the old entry first lets `AddType` replace a label instead of throwing on a
            // duplicate key. A null label throws at `ToLower`.
            if(_types.ContainsKey(type)){
				_types.Remove (type);
			}

            _types.Add(type, label.ToLower());
        }
        public Boolean HasType(PinItemType type)
        {
            return _types.ContainsKey(type);
        }
        public String GetType(PinItemType type)
        {
            if(_types.ContainsKey(type))
                return _types[type];
            // Unknown types yield an empty string rather than null.
            return "";
        }
    }

    public class PinItem
    {
        public ModuleItem Item { get; set; }
        public string ItemPosition { get; set; }

        public PinItem(ModuleItem item) : this(item, "") { }
        public PinItem(ModuleItem item, string position)
        {
            this.Item = item;
            this.ItemPosition = position;
        }
    }
}
