using Cyvetix.Folio.Api;
using System.Collections.Generic;
using System.Linq;

namespace Cyvetix.Folio
{
    /// <summary>
    /// Handles storage of content for the current package
    /// </summary>
    public static class Reference
    {
        /// <summary>
        /// List of Button objects compiled from all referenced buttons
        /// </summary>
        public static HashedList<CommandButton> Buttons = new HashedList<CommandButton>(item => item.Id);

        /// <summary>
        /// List of Hotspot objects compiled from all referenced hotspots
        /// </summary>
        public static HashedList<CommandHotspot> Hotspots = new HashedList<CommandHotspot>(item => item.Id);
    }
}
