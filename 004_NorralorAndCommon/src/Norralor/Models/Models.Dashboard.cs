/*
 * Dashboard configuration: a widget list plus options and metadata, all created empty so no
 * collection starts null.
 */
using System.Collections.Generic;
using Cyvetix.ContentParsers;

namespace Norralor.Models {
    public class DashboardSettings {
        public List<Widget> Widgets { get; set; }
        public OptionsList Options = new OptionsList();
        public OptionsList Metadata = new OptionsList();

        public DashboardSettings() {
            Widgets = new List<Widget>();
        }
    }
}
