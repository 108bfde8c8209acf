using System;
using System.Linq;

using Cymetra;
using Cymetra.UI;
using Cyvetix.Folio.Stores;

using Cyvetix.Folio.Models;


namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Presentation module.
    /// </summary>
    public class PresentationModule : Module
	{
		#region Public properties
		public Cyvetix.Folio.Models.Presentation Presentation { get; private set; }
		#endregion
		#region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.PresentationModule"/> class.
        /// </summary>
        /// <param name="presentation">Presentation.</param>
        /// <param name="moduleType">Module type.</param>
        public PresentationModule(Cyvetix.Folio.Models.Presentation presentation, string moduleType) : base(null, null, "")
		{
			// Presentation must be set before ReloadItems, which reads its title and, through the
			// repository, its ID.
			this.Presentation = presentation;
			this.Title = presentation.Title;
			this.Type = moduleType;
			// Items are loaded in the constructor, so creating a presentation module queries the
			// store.
			this.ReloadItems ();
        }

        /// <summary>
        /// Reloads the items
        /// </summary>
        public void ReloadItems()
        {
            Tracing.Trace ("Loading presentation module: {0}, type={1}", this.Presentation.Title, this.Type);
            var moduleType = AppManager.Modules.Find (this.Type);
            // An unregistered module type leaves Items as it was.
            if (moduleType != null)
            {
                this.Items = moduleType.LoadItemRepository ().GetItems (this);
            }
        }
        #endregion

        #region Presentation mutation
        /// <summary>
        /// Reorders the item.
        /// </summary>
        /// <param name="srcIndex">Source index.</param>
        /// <param name="destIndex">Destination index.</param>
        public void ReorderItem(int srcIndex, int destIndex)
        {
            using (var store = new PresentationItems ())
            {
                // The store is changed first and Items is then rebuilt from it rather than edited
                // in place; the other mutations below follow the same order.
                store.ReorderForPresentationByType (this.Presentation.ID, this.Type, srcIndex, destIndex);
            }
            this.ReloadItems();
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="index">Index.</param>
        public void RemoveItem(int index)
		{
			using (var store = new PresentationItems())
			{
                store.DeleteForPresentationByType (this.Presentation.ID, this.Type, index);
			}
            this.ReloadItems ();
		}

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void RemoveAllItems()
		{
			using (var store = new PresentationItems())
			{
                store.DeleteAllForPresentationByType (this.Presentation.ID, this.Type);
			}
			this.ReloadItems ();
		}

		/// <summary>
		/// Adds the presentation item at the current index of the list
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="item">Item.</param>
		public long InsertItem(PresentationItem item)
		{
			// Inserts at CurrentIndex.
			return this.InsertItem(item, this.CurrentIndex);
		}

        /// <summary>
        /// Adds the presentation item at a specific location in the list
        /// </summary>
        /// <returns>Reeturns the position of the item in the list.</returns>
        /// <param name="item">Item.</param>
        /// <param name="index">Index.</param>
        public long InsertItem(PresentationItem item, int index)
		{
            long reval = 0;
			using (var store = new PresentationItems ())
			{
                // The item is bound to this presentation before it is stored.
                item.PresentationID = this.Presentation.ID;
                reval = store.AddWithoutNotification(item);
                // The new row is moved from its own Order to index; the value returned is the one
                // from AddWithoutNotification, taken before this move.
                store.ReorderForPresentationByType(this.Presentation.ID, this.Type, item.Order, index);
			}
            this.ReloadItems ();
            return reval;
        }

		#endregion
	}
}
