using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Provider;

using Cymetra.UI;

using Cyvetix.Folio.Parsers;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module view controller.
    /// </summary>
    public abstract class ModuleViewController : Activity
	{
        #region Private properties
        string _defaultMenuTitle;
        /// <summary>
        /// Created lazily by Commands; OnDestroy disposes it only if it was ever created.
        /// </summary>
        ModuleCommands _commands;
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        public ModuleContext Context { get; private set; }

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public Module Module { get { return Context.Module; } }

        /// <summary>
        /// Gets the commands.
        /// </summary>
        /// <value>
        /// The commands.
        /// </value>
        public ModuleCommands Commands
        {
            get
            {
                if (_commands == null)
				{
                    _commands = new ModuleCommands (Context);
				}
                return _commands;
            }
        }
        #endregion

        #region Public accessor methods
        /// <summary>
        /// Gets the title of the module, preferring an explicit title on the module.
        /// </summary>
        /// <value>
        /// The module title.
        /// </value>
        public string ModuleTitle {
            get
            {
                // Requires Module to be set; Title is returned unchanged while menu titles are
                // lower-cased.
                if (!string.IsNullOrEmpty (Module.Title))
                {
                    return Module.Title;
                }
                if (!string.IsNullOrEmpty (Module.MenuTitle))
				{
                    return Module.MenuTitle.ToLower ();
				}
                // _defaultMenuTitle comes from the "menu-title" extra in OnCreate, falling back to
                // "module".
                return _defaultMenuTitle.ToLower ();
            }
        }

        /// <summary>
        /// Gets the title of the module, preferring an explicit menu title on the module.
        /// </summary>
        /// <value>
        /// The module menu title.
        /// </value>
        public string ModuleMenuTitle {
            get
            {
                // Returns empty with no module, which keeps OnCreate from setting Title.
                if (Module == null)
				{
                    return "";
				}
                if (!string.IsNullOrEmpty (Module.MenuTitle))
				{
                    return Module.MenuTitle.ToLower ();
				}
                return _defaultMenuTitle.ToLower ();
            }
        }

        /// <summary>
        /// Gets the parent (section) view controller that navigated here.
        /// </summary>
        /// <value>
        /// The section view controller.
        /// </value>
        public ISectionController SectionViewController
        {
            get { return _sectionViewController; }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Sets the subtitle for the title.
        /// </summary>
        /// <param name="subTitle">Subtitle.</param>
        public void SetSubTitle (string subTitle)
        {
            // The " (filtered)" marker is appended here, so callers pass the plain subtitle.
            if (this.Module.IsFiltered)
            {
                subTitle = subTitle + " (filtered)";
            }
            _formattedSubTitle = subTitle;
        }

        /// <summary>
        /// Gets the module data.
        /// </summary>
        /// <returns>The module data.</returns>
        /// <typeparam name="ItemT">The 1st type parameter.</typeparam>
        public List<ItemT> GetModuleData<ItemT> () where ItemT : class
        {
            // The module is looked up again by the id stored in the intent; items that are not
            // ItemT become null entries.
            string sModuleID = this.Intent.GetStringExtra("module-id");
            var module = AppManager.Content.Shell.Modules.Where(m => m.Id.Equals(sModuleID)).FirstOrDefault();
            List<ModuleItem> lstModuleItems = new List<ModuleItem>();
            foreach (var mi in module.Items)
            {
                lstModuleItems.Add(mi);
            }
            return lstModuleItems.Select(i => i as ItemT).ToList();
        }

        /// <summary>
        /// Unloads and reloads the contents of this view controller
        /// </summary>
        public void ReloadItems ()
        {
            // Items are unloaded before loading so nothing is kept from the old set; the title is
            // refreshed once the items are back.
            OnUnloadItems ();
            OnLoadItems ();
            OnUpdateTitle ();
		}

        /// <summary>
        /// Method called after a handler tries to navigate on a module
        /// </summary>
        /// <param name="navContext">Navigation context.
        /// This is an opaque type that only the handler (which pushed the module item) knows about
        /// </param>
        /// <param name="itemIndex">Item index.</param>
        /// <param name="animate">If set to <c>true</c> navigation should be animated.</param>
        public void PushItem(object navContext, int itemIndex, bool animate)
        {
            // The title is updated after the push so it reflects the item now shown.
            this.OnPushItem(navContext, itemIndex, animate);
            this.OnUpdateTitle();
        }
        #endregion
        #region Abstract Methods

        /// <summary>
        /// Called on loading module items
        /// </summary>
        public abstract void OnLoadItems ();

        /// <summary>
        /// Called on unloading module items.
        /// </summary>
        public abstract void OnUnloadItems ();

        /// <summary>
        /// Called when the module should update the title displayed by SectionViewController
        /// </summary>
        public abstract void OnUpdateTitle ();

        /// <summary>
        /// Called by the module view controller to handle a navigation event.
        /// </summary>
        /// <param name="navContext">Navigation context.</param>
        /// <param name="itemIndex">Item index.</param>
        /// <param name="animate">If set to <c>true</c> navigation should be animated.</param>
        public abstract void OnPushItem(object navContext, int itemIndex, bool animate);
        #endregion
        #region Implementation
        /// <summary>
        /// Provides a module view controller instance when supplied with a module
        /// </summary>
        /// <returns>Module view controller</returns>
        /// <param name="sectionViewController">Context of the section that creates the module view controller.</param>
        /// <param name="module">Module.</param>
        public static ModuleViewController CreateFromModule(Context sectionViewController, Module module)
        {
            // Types with no registered definition, or whose definition returns null, get a
            // GenericModuleViewController.
            var moduleDefinition = AppManager.Modules.Find(module.Type);
			ModuleViewController viewController = null;

            if (moduleDefinition != null)
            {
                viewController = moduleDefinition.LoadViewController (module);
            }
            if (viewController == null)
            {
                viewController = new GenericModuleViewController (module);
            }

            // The section controller is taken from the context that creates the module,
            // so the module can track back to it.
            viewController._sectionViewController = sectionViewController as ISectionController;
            // The creating context is kept because PushActivity starts the activity from it, not
            // from this instance.
            viewController._androidContext = sectionViewController;
            // The intent targets the concrete controller type; Android builds a fresh instance of
            // it, which rebuilds its state from these extras in OnCreate.
            viewController._intent = new Intent (sectionViewController, viewController.GetType ());
            // Do this so that when we launch the intent we can get extras for the activity
            // that let us re-grab the module that needs to be shown.
            viewController._intent.PutExtra ("module-id", module.Id);
            viewController._intent.PutExtra ("menu-title", viewController._defaultMenuTitle);

            return viewController;
        }

        /// <summary>
        /// Gets the module intent.
        /// </summary>
        /// <value>The module intent.</value>
        public Intent ModuleIntent 
        {
            get { return _intent; }
        }

        /// <summary>
        /// Only takes effect if called before PushActivity or PushActivityForResult, since the
        /// extra travels on the intent.
        /// </summary>
        public void SetBooleanExtra (string sID, bool bValue)
        {
            _intent.PutExtra (sID, bValue);
        }

        /// <summary>
        /// For view controllers to push the ModuleViewController into the top of the view stack.
        /// </summary>
        public void PushActivity (bool newActivity)
        {
            if (newActivity)
            {
                // Required.  If this isn't here it won't swap activities.
                _intent.AddFlags (ActivityFlags.NewTask);
            }

            _androidContext.StartActivity (_intent);
        }

        public void PushActivityForResult (Activity activity, int iCode)
        {
            // iCode comes back as the request code in the calling activity's OnActivityResult.
            activity.StartActivityForResult (_intent, iCode);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.ModuleViewController"/> class.
        /// </summary>
        public ModuleViewController () : base ()
		{
        }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.ModuleViewController"/> class.
		/// </summary>
		/// <param name="module">Module.</param>
		public ModuleViewController(Module module) : base()
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.ModuleViewController"/> class.
        /// </summary>
        /// <param name="module">Module.</param>
        /// <param name="menuTitle">Menu title.</param>
        public ModuleViewController(Module module, string menuTitle) : base()
        {
        }

        /// <summary>
        /// Called when a module item is being loaded to the entry view controller stack.
        /// </summary>
        /// <param name="bundle">Bundle.</param>
        protected override void OnCreate (Bundle bundle)
		{
            base.OnCreate (bundle);

            // Missing extras fall back to placeholders; an unknown id leaves the module null,
            // which ModuleMenuTitle tolerates.
            string loadTitle = Intent.GetStringExtra ("menu-title") ?? "module";
            string moduleId = Intent.GetStringExtra ("module-id") ?? "Data not available";

            var module = AppManager.Content.Shell.Modules.Where (m => m.Id == moduleId).FirstOrDefault ();

			// Context must be set before ModuleMenuTitle is read, since Module is read through
			// Context.
			this.Context = new ModuleContext(module, this);
            this._itemsLoaded = false;
            this._defaultMenuTitle = loadTitle;
			
			if (!string.IsNullOrEmpty (ModuleMenuTitle))
			{
				Title = ModuleMenuTitle;
			}
			
			// Unsubscribed in OnDestroy; while subscribed, the event source holds a reference to
			// this activity.
			AppManager.Events.ModuleItemsChanged += HandleModuleItemsChanged;
        }

        /// <summary>
        /// Called when a module should clean up it's resources on the ViewContent stack.
        /// </summary>
        protected override void OnDestroy ()
		{
            AppManager.Events.ModuleItemsChanged -= HandleModuleItemsChanged;

            if (_commands != null)
            {
                _commands.Dispose();
            }

            // After this, Module and ModuleTitle can no longer be read on this controller.
            Context.Dispose ();
			Context = null;

            base.OnDestroy ();
        }

        void HandleModuleItemsChanged (object sender, EventArgs e)
        {
            // Only the current activity reloads; other instances ignore the change.
            if (this != Cymetra.App.Current)
                return;
			
			OnUnloadItems ();
			// The flag is cleared between unload and load and set again only once loading returns.
			_itemsLoaded = false;
			OnLoadItems ();
			_itemsLoaded = true;
        }

        /// <summary>
        /// Called when the layout has become visible and is attached
        /// </summary>
        public override void OnContentChanged ()
		{
			base.OnContentChanged();

            // Items load on the first content change only; later changes are ignored while the
            // flag stays true.
            if (!_itemsLoaded)
			{
                OnLoadItems ();
                _itemsLoaded = true;
			}
		}

        /// <summary>
        /// Called when the module is being displayed.
        /// </summary>
        protected override void OnResume ()
        {
            base.OnResume ();

            // The title is refreshed on every resume, not only on first display.
            OnUpdateTitle ();
        }

        /// <summary>
        /// Called when the module is being hidden.
        /// </summary>
        protected override void OnStop ()
        {
            base.OnStop ();
            // Leaving the screen clears the shell's command bar; Commands creates the command
            // object if none exists yet.
            Commands.Clear ();
        }
        #endregion

        #region Local variables
        string _formattedSubTitle;
        ISectionController _sectionViewController;
        Context _androidContext;
        Intent _intent;
        public bool _itemsLoaded;
		#endregion
	}
}
