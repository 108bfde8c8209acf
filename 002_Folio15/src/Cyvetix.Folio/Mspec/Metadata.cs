/*
 * Holds the package fields that MetaBuilder writes into the metadata element. Each starts as an
 * empty string, so none is null.
 */
using System;
namespace Cyvetix.Folio.Mspec
{
	public class Metadata
	{
		public string Id;
		public string Version;
		public string Authors;
		public string Description;
		public string Summary;
		public string Tags;
		public string ReleaseNotes;

		public Metadata()
		{
			Id = "";
			Version = "";
			Authors = "";
			Description = "";
			Summary = "";
			Tags = "";
			ReleaseNotes = "";
		}
	}
}
