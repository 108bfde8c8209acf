/*
 * Checks that a presentation's documents and slides are numbered separately in the
 * PresentationItems store: inserting a document at position 0 and deleting a slide renumber only
 * their own list. Two of each are stored first, then read back through fresh stores.
 */
using System;
using System.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;
using Xunit;

namespace Folio.Tests.Rules
{
	public class PresentationsTests
	{
		[Fact]
		public void Items_inserted_or_deleted_keep_the_order_of_their_own_list()
		{
			// A random ID keeps rows left in the store by earlier runs out of this test's queries.
			var presentation = new Presentation { ID = new Random().Next(1000000, int.MaxValue), Title = "Show" };
			using (var store = new PresentationItems())
			{
				foreach (var name in new[] { "A", "B" })
					store.Add(new PresentationItem { PresentationID = presentation.ID, ModuleType = "documents", Description = name });
				foreach (var name in new[] { "S1", "S2" })
					store.Add(new PresentationItem { PresentationID = presentation.ID, ModuleType = "images", Description = name, IsSlide = true });
			}
			// Opens a new store on each call and renders one kind as Description followed by
			// Order.
			Func<bool, string[]> list = slides =>
			{
				using (var store = new PresentationItems())
					return store.GetByPresentationId(presentation.ID).Where(i => i.IsSlide == slides).Select(i => i.Description + i.Order).ToArray();
			};

			new PresentationModule(presentation, "documents").InsertItem(new PresentationItem { ModuleType = "documents", Description = "D" }, 0);
			using (var store = new PresentationItems())
				store.Delete(store.GetByPresentationId(presentation.ID).First(i => i.Description == "S1"));

			// D inserted at 0 pushes A and B to 1 and 2; deleting S1 moves S2 down to 0.
			Assert.Equal(new[] { "D0", "A1", "B2" }, list(false));
			Assert.Equal(new[] { "S20" }, list(true));
		}
	}
}
