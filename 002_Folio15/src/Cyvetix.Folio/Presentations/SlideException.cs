/*
 * Exception type that carries only a message string.
 */
using System;

namespace Cyvetix.Folio.Presentations {
	class SlideException : Exception {
		public SlideException (string message) : base (message)
		{
		}
	}
}
