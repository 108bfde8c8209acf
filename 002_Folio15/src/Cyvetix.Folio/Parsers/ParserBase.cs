/*
 * Gives derived parsers a Parserbase built with AppManager.Content.Diagnostics.
 */
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Parsers
{
	public class ParserBase : Parserbase
	{
		public ParserBase() : base(AppManager.Content.Diagnostics)
		{
		}
	}
}
