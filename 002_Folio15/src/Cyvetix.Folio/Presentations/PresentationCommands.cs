/*
 * Builds the presentation toolbar and refreshes it. GetCommands inspects the current module view's
 * context to choose which buttons appear, in this order: optional clip, Insert Slide and Edit
 * Slide, a spacer, optional Share, Send, then Pin. UpdateCommands repeats the edit check and finds
 * Edit Slide by its Tag of 100, so both methods must keep that tag; it updates nothing else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymetra.And.Controls;
using Cymetra.UI;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Presentations {
	public static class PresentationCommands {
		public static List<ToolbarButton> GetCommands (
			IPresentationController controller)
		{
			var toolItems = new List<ToolbarButton> ();

			// The Pin label is fixed when the list is built; the handler reads Pinned at click
			// time and asks for the opposite state.
			var pinButton = new CommandBarButton (
				IconType.Bookmark, 
				controller.Presentation.Pinned ? "Un-Pin" : "Pin", 
				(sender, e) => controller.PinPresentation (
					!controller.Presentation.Pinned));

			var editEnabled = false;
			ModuleContext moduleContext = null;
			var firstIndex = 0;

			// firstIndex holds the module's item count and stays 0 when there is no view, context
			// or module, which later checks rely on to avoid touching moduleContext.
			if (controller.CurrentModuleViewController != null) {
				moduleContext = controller.CurrentModuleViewController.Context;

				if (moduleContext != null && moduleContext.Module != null)
					firstIndex = moduleContext.Module.Items.Count;
			}

			// Edit is possible only when the current item is a PresentationModuleItem whose
			// original item is exactly CustomSlide (a subclass fails the GetType comparison) and
			// reports CanEdit.
			if (!controller.Presentation.Imported && firstIndex > 0 
				&& moduleContext.Module.CurrentIndex < firstIndex) {
				var item = moduleContext.Module.Items [moduleContext.Module.CurrentIndex] 
					as PresentationModuleItem;

				editEnabled = item != null &&
					item.OriginalItem.GetType () == typeof(CustomSlide) &&
					((CustomSlide)item.OriginalItem).CanEdit;
			}

			if (controller.IsClippingAvailable && firstIndex > 0 && moduleContext.IsClippingAvailable) {
				var context = new PinItemContext ();
				context.AddType (PinItemType.OneToSlides, "Current slide");

				// With a single item only Current slide is offered; with two or more, All slides
				// is added too.
				if (firstIndex > 1)
					context.AddType (PinItemType.AllToSlides, "All slides");

				// The resolver runs later, when a pin type is chosen, and reads the module's
				// current item or all typed items at that moment.
				context.Resolver = (type, pinItems) => {
					if (type == PinItemType.OneToSlides) {
						var item = moduleContext.Module.GetCurrentTypedItem<PresentationModuleItem> ();
						pinItems.Add (new PinItem (item, item.Position));
					} else if (type == PinItemType.AllToSlides) {
						foreach (var item in moduleContext.Module.GetTypedItems<PresentationModuleItem> ())
							pinItems.Add (new PinItem (item, item.Position));
					}
				};

				toolItems.Add (AppManager.Presentations.CreateClipButton (context));
			}
			
			if (!controller.Presentation.Imported &&
				moduleContext != null && moduleContext.Module != null && moduleContext.Module.Type == "slides") {
				toolItems.Add (new CommandBarButton (
					IconType.File, 
					"Insert Slide", 
					(sender, e) => controller.InsertPresentationSlide ()));
			}
			
			if (!controller.Presentation.Imported &&
				moduleContext !=null && moduleContext.Module != null && moduleContext.Module.Type == "slides") {
				toolItems.Add (new CommandBarButton (
					IconType.Pencil, 
					"Edit Slide", 
					(sender, e) => controller.EditPresentationSlide ()) {
					IsEnabled = editEnabled,
					Tag = 100
				});
			}
			
			toolItems.Add (new CommandBarSpace ());

			if (!controller.Presentation.Imported) {
				toolItems.Add (new CommandBarButton (
					IconType.Sharesquare, 
					"Share", 
					(sender, e) => controller.SharePresentation ()));
			}
			
			toolItems.Add (new CommandBarButton (
				IconType.Sendtotablet, 
				"Send", 
				(sender, e) => controller.SendPresentation ()));
			
			toolItems.Add (pinButton);

			return toolItems;
		}

		public static void UpdateCommands (IPresentationController controller, ToolbarButton[] items)
		{
			var editEnabled = false;
			ModuleContext moduleContext = null;
			var firstIndex = 0;

			if (controller.CurrentModuleViewController != null) {
				moduleContext = controller.CurrentModuleViewController.Context;

				if (moduleContext != null && moduleContext.Module != null)
					firstIndex = moduleContext.Module.Items.Count;
			}

			if (!controller.Presentation.Imported && firstIndex > 0 && moduleContext.Module.CurrentIndex < firstIndex) {
				var item = moduleContext.Module.Items [moduleContext.Module.CurrentIndex] 
					as PresentationModuleItem;

				editEnabled = item != null &&
					item.OriginalItem.GetType () == typeof(CustomSlide) &&
					((CustomSlide)item.OriginalItem).CanEdit;
			}

			// Imported presentations get no Edit Slide button, so the lookup is skipped; a missing
			// button is simply ignored.
			if (!controller.Presentation.Imported) {
				var editButton = items.Where (b => b.Tag == 100).FirstOrDefault ();

				if (editButton != null)
					editButton.IsEnabled = editEnabled;
			}
		}
	}
}
