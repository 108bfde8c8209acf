/*
 * Keeps each presentation's items in ordered groups: one group for slides (IsSlide) and one group
 * per ModuleType for the non-slide items. Within a group, Order is meant to run 0, 1, 2 and so on.
 * The type string "slides" selects the slide group, and any other string is taken as a ModuleType.
 * Add appends an item with the next Order, ReorderForPresentationByType shifts Orders with SQL
 * updates inside a transaction, and deletes renumber the affected group through
 * FixupOrdersForPresentationItemsByType. Deleting an item whose ModuleId is "custom" also deletes
 * its CustomSlideState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Models;
using Cymetra;

namespace Cyvetix.Folio.Stores
{
    public class PresentationItems : Cymetra.Store<PresentationItem>
    {
        ///
        ///  Constructor sets a short busy timeout
        ///
        public PresentationItems() : base(new FolioSource())
        {
            // This sets the BusyTimeout of this store's own source to one second.
            Source.BusyTimeout = TimeSpan.FromSeconds(1.0);
        }
        
        public PresentationItem GetById(int id)
        {
            return GetAllComposable().Where(p => p.ID == id).FirstOrDefault();
        }

        public List<PresentationItem> GetByPresentationId(int presentationId)
        {
            // The sort is by Order alone, so slides and the module groups interleave wherever
            // their Order values coincide.
            return GetAllComposable().Where(p => p.PresentationID == presentationId).OrderBy(p => p.Order).ToList();
        }

        public IEnumerable<PresentationItem> GetByPresentationIdComposable(int presentationId)
        {
            return GetAllComposable().Where(p => p.PresentationID == presentationId);
        }

        ///
        ///  Add overrides the base class implementation because we need to fix the order
        ///
        public override long Add(PresentationItem item)
        {
            // Add inserts the item and then raises the change notification. Callers can use
            // AddWithoutNotification when they want to insert without firing the event.
            long id = AddWithoutNotification(item);
            OnStoreChanged();
            return id;
        }

        public long AddWithoutNotification(PresentationItem item)
        {
            //
            //  Get the next order num for ModuleType / Slides (isSlide=1) 
            //
            if (item.Order < 0)
            {   
                // A negative Order means "append". The next Order is the count of items already in
                // the group, so slides with Orders 0, 1 and 2 give a new slide Order 3. This
                // equals the maximum plus one only while the group's Orders are contiguous from 0.
                int nextOrder = 0;
                if (item.IsSlide)
                {                    
                    nextOrder = GetByPresentationIdComposable(item.PresentationID).Where(pi => pi.IsSlide).Count();  
                }
                else
                {  
                    // Non-slide items are counted only against items with the same ModuleType.
                    nextOrder = GetByPresentationIdComposable(item.PresentationID).Where(pi => pi.ModuleType == item.ModuleType && !pi.IsSlide).Count();  
                }
                item.Order = nextOrder;
            }
            
            // The insert goes straight to Source, so OnStoreChanged is not called on this path.
            return this.Source.Insert(item);
        }
        
        ///
        ///  Get the items of a type, sorted by order
        ///
        protected List<PresentationItem> GetForPresentationByType(int presentationId, string type)
        {
            // The result is sorted by Order, so a list index here is the item's position within
            // its group. This is the index that the reorder and delete-by-index methods take.
            List<PresentationItem> items;
            if (type == "slides")
            {
                items = GetByPresentationIdComposable(presentationId).Where(pi => pi.IsSlide).OrderBy(pi => pi.Order).ToList();
            }
            else
            {
                items = GetByPresentationIdComposable(presentationId).Where(pi => pi.ModuleType == type && !pi.IsSlide).OrderBy(pi => pi.Order).ToList();
            }
            return items;
        }

        public bool FixupOrdersForPresentationItems(IEnumerable<PresentationItem> items)
        {
            // Renumbers the slide group and then each ModuleType found among the non-slide items.
            // It returns true if any row was rewritten. The sequence is enumerated several times,
            // so a materialized list avoids re-running a query.
            bool didFix = false;

            if (FixupOrdersForPresentationItemsByType(items, "slides"))
            {
                didFix = true;
            }
            
            // DistinctBy yields one representative item per ModuleType, and only its ModuleType is
            // used.
            foreach (var distItem in items.Where(pi => !pi.IsSlide).DistinctBy(pi => pi.ModuleType))
            {
                if (FixupOrdersForPresentationItemsByType(items, distItem.ModuleType))
                {
                    didFix = true;
                }
            }

            return didFix;
        }

        public bool FixupOrdersForPresentationItemsByType(IEnumerable<PresentationItem> items, string type)
        {
            ///
            ///  Apply filter for specific module
            ///
            if (type == "slides")
            {
                items = items.Where(i => i.IsSlide);
            }
            else
            {
                items = items.Where(i => !i.IsSlide && (i.ModuleType == type));
            }

            bool didFix = false;

            // Walks the group in Order order and rewrites any item whose Order differs from its
            // position. For example, Orders 0, 2 and 5 become 0, 1 and 2, which issues two
            // updates. With duplicate Orders such as 1 and 1, the second item takes the next
            // position.
            int order = 0;
            foreach (var item in items.OrderBy(i => i.Order))
            {    
                if (item.Order != order)
                {                            
                    // The update goes directly to the database. The in-memory item keeps its old
                    // Order, and no change event fires.
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = " + order.ToString() + " WHERE ID = {0}", item.ID));                                                
                    didFix = true;
                }
                order++;
            }            

            return didFix;
        }

        ///  
        ///  ReorderForPresentation:
        ///
        public void ReorderForPresentationByType(int presentationId, string type, int srcIndex, int destIndex)
        {
            // srcIndex and destIndex are positions in the sorted group, not Order values. Equal or
            // negative indexes do nothing, while an index past the end of the group reaches the
            // exception below.
            if (srcIndex == destIndex || srcIndex < 0 || destIndex < 0) return;

            // The where clause limits every update to the group. ModuleType is bound through the ?
            // placeholder using whereArgs.
            string where = "";
            object[] whereArgs;
            if (type == "slides")
            {
                where = String.Format("PresentationID = '{0}' AND IsSlide = '1' ", presentationId);
                whereArgs = new object[0];
            }
            else
            {
                where = String.Format("PresentationID = '{0}' AND ModuleType = ? AND IsSlide = '0' ", presentationId);
                whereArgs = new object[] { type };
            }
            
            // GetExistingByIndex converts each position into that item's stored Order, or -1 when
            // the position is out of range.
            int srcOrder  = GetExistingByIndex(presentationId, type, srcIndex);
            int destOrder = GetExistingByIndex(presentationId, type, destIndex);

            if (srcOrder < 0 || destOrder < 0) throw new Exception("Invalid indexes while moving presentation item");
            
            // All three updates of either branch run in one transaction. For a move down, take A
            // through E with Orders 0 to 4 and move index 1 to 3: B is parked at -1, C and D shift
            // from 2 and 3 to 1 and 2, and B takes 3. The result is A0, C1, D2, B3, E4.
            this.Source.BeginTransaction();
            try 
            {
                // For a move up, take A through E with Orders 0 to 4 and move index 3 to 1.
                // Incrementing Orders of 1 or more gives B2, C3, D4, E5. The row now at
                // srcOrder+1, which is 4 (D), becomes 1. Orders above 3 are then decremented, so E
                // becomes 4. The result is A0, D1, B2, C3, E4.
                if (srcOrder > destOrder)
                {   
                    //Increment all numbers greater than or equal to destOrder
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = ([Order] + 1) WHERE {0} AND [Order] >= '{1}'", 
                        where, destOrder), whereArgs);
                                
                    //then set srcOrder+1 to destOrder
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = '{0}' WHERE {1} AND [Order] = '{2}'", 
                       destOrder, where, srcOrder + 1), whereArgs);

                    //decrement all numbers greater than srcOrder in the same category
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = [Order] - 1 WHERE {0} AND [Order] > {1}", 
                        where, srcOrder), whereArgs);
                }
                else if (destOrder > srcOrder)
                {   
                    //set existing numbers to -1 temporiraly so it doesn't get messed up by the next 2 statements
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = -1 WHERE {0} AND [Order] = '{1}'", 
                        where, srcOrder), whereArgs);
                    
                    //decrement numbers greater than the destination order and
                    //including the destination-order. Between the source-order and the destination-order.
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = ([Order] - 1) WHERE {0} AND [Order] > '{1}' AND [Order] <= '{2}'", 
                        where, srcOrder, destOrder), whereArgs);
                
                    //lastly set destination-order to the now temporary -1 row.
                    this.Source.Execute(String.Format("UPDATE PresentationItem SET [Order] = '{0}' WHERE {1} AND [Order] = '-1'", 
                        destOrder, where), whereArgs);
                }
                this.Source.Commit();
            }
            finally 
            {
                this.Source.Rollback();
            }
        }

        /// <summary>
        /// Returns -1 for an out-of-range index, which ReorderForPresentationByType turns into an
        /// exception.
        /// </summary>
        private int GetExistingByIndex(int presentationId, string type, int index)
        {
            var items = GetForPresentationByType(presentationId, type);
            if (index >= items.Count || index < 0) return -1;            
            
            return items[index].Order;
        }

        ///
        ///  Delete, after deleting single item, we need to update orders for affected module type
        ///
        public override void Delete(PresentationItem item)
        {
            //
            //  Just delete this item, do not update the orders
            //
            InternalDelete(item);


            //
            //  Update the orders for the remaining items by type
            //
            var items = GetByPresentationId(item.PresentationID);
            // Only the deleted item's group is renumbered. The list is reloaded from the store
            // after the delete, so slides 0 and 2, left after deleting Order 1, are rewritten to 0
            // and 1.
            FixupOrdersForPresentationItemsByType(items, item.IsSlide ? "slides" : item.ModuleType);
        }

        /// <summary>
        /// An index outside the group returns silently. Delete has already renumbered this group,
        /// so the fixup below rewrites rows only if the reloaded Orders still have gaps.
        /// </summary>
        public void DeleteForPresentationByType(int presentationId, string type, int index)
        {
            if (index < 0) return;

            var items = GetForPresentationByType(presentationId, type);
            if (index >= items.Count) return;
            
            var item = items[index];
            Delete(item);

            var allItems = GetByPresentationId(presentationId);
            FixupOrdersForPresentationItemsByType(allItems, type);
        }

        /// <summary>
        /// The items are read before the bulk delete so that their custom slide states can still be
        /// removed afterwards. The single DELETE bypasses Delete, so there is no per-item
        /// renumbering and OnStoreChanged is not called from here.
        /// </summary>
        public void DeleteAllForPresentation(int presentationId)
        {
            var items = GetByPresentationId(presentationId);
            string where = String.Format("PresentationID = '{0}' ", presentationId);

            this.Source.BeginTransaction();          
            try 
            {
                this.Source.Execute(String.Format("DELETE FROM PresentationItem WHERE {0}", where));

                foreach (var i in items)
                {
                    if (i.ModuleId == "custom")
                        CustomSlideState.Delete(i.ModuleItemId);
                }
                this.Source.Commit();
            }
            finally 
            {
                this.Source.Rollback();
            }                      
        }

        /// <summary>
        /// The whole group is removed, so it needs no renumbering and the other groups keep their
        /// Orders. The items are again captured first for the CustomSlideState cleanup.
        /// </summary>
        public void DeleteAllForPresentationByType(int presentationId, string type)
        {
            var items = GetForPresentationByType(presentationId, type);
            string where = "";
            object[] whereArgs;
            if (type == "slides")
            {
                where = String.Format("PresentationID = '{0}' AND IsSlide = '1' ", presentationId);
                whereArgs = new object[0];
            }
            else
            {
                where = String.Format("PresentationID = '{0}' AND ModuleType = ? AND IsSlide = '0' ", presentationId);
                whereArgs = new object[] { type };
            }
            this.Source.BeginTransaction();          
            try 
            {
                this.Source.Execute(String.Format("DELETE FROM PresentationItem WHERE {0}", where), whereArgs);
                foreach (var i in items)
                {
                    if (i.ModuleId == "custom")
                        CustomSlideState.Delete(i.ModuleItemId);
                }
                this.Source.Commit();
            }
            finally 
            {
                this.Source.Rollback();
            }
        }
                        
        /// <summary>
        /// An item whose ModuleId is "custom" has its CustomSlideState deleted by ModuleItemId
        /// before its row is removed through the base store.
        /// </summary>
        private void InternalDelete(PresentationItem item)
        {
            if (item.ModuleId == "custom")
                CustomSlideState.Delete(item.ModuleItemId);

            base.Delete(item);
        }
        
        /// <summary>
        /// Adds the app-wide FirePresentationsChanged event after the base notification. Add
        /// reaches this method explicitly.
        /// </summary>
        protected override void OnStoreChanged()
        {
            base.OnStoreChanged();
            AppManager.Events.FirePresentationsChanged();
            
        }
    }
}
