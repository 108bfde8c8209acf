/*
 * Collection page for a presentation slide that refers to its PresentationModuleItem through a
 * weak reference instead of holding it directly.
 */
using System;
using Cyvetix.Folio.Api;
using Cymetra.UI;
using Cymetra.Viewer;

namespace Cyvetix.Folio.Models
{
	public class SlidePage : Page
	{
        private Cymetra.WeakReference<PresentationModuleItem> _itemRef;

        public SlidePage(string id, Collection collection, PresentationModuleItem item)
            : base(id, collection)
        {
            _itemRef = new Cymetra.WeakReference<PresentationModuleItem>(item);
		}

        /// <summary>
        /// Returns whatever the weak reference currently holds as its target.
        /// </summary>
        public PresentationModuleItem PresentationItem
        {
            get { return _itemRef.Target; }
        }
    }
}
