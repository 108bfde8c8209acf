/*
 * Abstract presentation picker whose implementations answer through a callback taking a flag and
 * an integer.
 */
using System;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Controllers
{
	public abstract class PresentationPickController
	{
		public PresentationPickController()
		{
		}
		
		public abstract void Invoke(Action<bool, int> callback);
	}
}
