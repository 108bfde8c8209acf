/*
 * Abstract contract for loading module definitions, navigating to a URI and exposing the current
 * view.
 */
using System;

namespace Cyvetix.Folio.Controllers
{
	public abstract class AppController
	{
		public abstract void OnLoadModuleDefinitions();
		
		public abstract void OnNavigate(Uri url);
		public abstract object CurrentView { get;  }
	}
}
