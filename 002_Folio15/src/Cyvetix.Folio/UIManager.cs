/*
 * Acts as a front over the app and shell controllers for navigation, the toolbar, popups and the
 * current view. Each controller is resolved once through GetUIController on first use and then
 * cached in its field. GetUIController builds the Type registered in Config._controllerRegistry
 * with Activator.CreateInstance, so each registered type needs a public parameterless constructor
 * and each call creates a new instance.
 */
using System;
using Cymetra.Interfaces;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio
{
    public class UIManager
    {
		private Controllers.AppController _appController = null;
		/// <summary>
		/// The controller is resolved on first access and the same instance is reused afterwards.
		/// </summary>
		private Controllers.AppController App
		{
			get
			{
				if (_appController == null)
				{
                    _appController = AppManager.UI.GetUIController<Controllers.AppController>(UIControllerType.AppController);
				}
				return _appController;
			}
		}

		private Controllers.ShellController shellController = null;
		/// <summary>
		/// This cached ShellController backs CommandBar, StatusPopup and both progress-popup
		/// methods.
		/// </summary>
		private Controllers.ShellController Shell
		{
			get
			{
				if (shellController == null)
				{
                    shellController = AppManager.UI.GetUIController<Controllers.ShellController>(UIControllerType.ShellController);
				}

				return shellController;
			}
		}

		public void Navigate(Uri url)
		{
			App.OnNavigate(url);
		}

		public void Navigate(string url)
		{
            // Null or empty strings are ignored. Any other malformed string makes the Uri
            // constructor throw UriFormatException.
            if (string.IsNullOrEmpty(url)) return;

			Navigate(new Uri(url));
		}

		public IToolbar CommandBar
		{
			get { return Shell.CommandBar; }
		}

		public IPopupStatus StatusPopup
		{
			get { return Shell.StatusPopup; }
		}

		public IPopupProgress GetNewProgressPopup()
		{
			return Shell.GetNewProgressPopup();
		}

		public IPopupProgress GetCurrentProgressPopup()
		{
			return Shell.GetCurrentProgressPopup();
		}

		public object CurrentView
		{
			get { return App.CurrentView; }
		}

		/// <summary>
		/// The method throws when the type is not registered. It also throws when the created
		/// object is not an ObjectT, because the as cast yields null in that case.
		/// </summary>
		internal ObjectT GetUIController<ObjectT>(UIControllerType type) where ObjectT : class
		{
			if (!AppManager.Config._controllerRegistry.ContainsKey(type))
			{
				throw new Exception(string.Format("UI Controller of UIControllerType={0} was not registered", type.ToString()));
			}

			var controller = Activator.CreateInstance(AppManager.Config._controllerRegistry[type]) as ObjectT;
			if (controller == null)
			{
				throw new Exception(string.Format("UI Controller of UIControllerType={0} could not be created as Type={1}", type.ToString(), typeof(ObjectT).ToString()));
			}
			return controller;
		}
    }
}
