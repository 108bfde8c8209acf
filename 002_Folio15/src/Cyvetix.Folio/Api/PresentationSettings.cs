/*
 * Holds the presentation options as plain data with no behaviour of its own: an enabled flag, a
 * category list, forms settings, the share and send server endpoints, and the blocks of copy text.
 */
using System.Collections.Generic;

using Cymetra;
using Cymetra.Assets;
using Cymetra.UI;

using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Api
{
	public class PresentationSettings
	{
		public bool Enabled
		{
			get; set;
		}

        /// <summary>
        /// Categories and FormsSettings have private setters, so callers fill the instances made by
        /// the constructor and cannot swap in new ones.
        /// </summary>
        public List<string> Categories
        {
            get;
            private set;
        }

        public FormsSettings FormsSettings
        {
            get;
            private set;
        }

        public string SharePackageServerURL
        {
            get;
            set;
        }

        public string SharePackageServerAPI
        {
            get;
            set;
        }

        public string SendPackageServerURL
        {
            get;
            set;
        }
        
        public string SendPackageServerAPI
        {
            get;
            set;
        }

        public string SendHistoryURL
        {
            get;
            set;
        }

        public string SendIntroCopy
        {
            get;
            set;
        }

        public string SendBodyCopy
        {
            get;
            set;
        }

        public string SendProposedCopy
        {
            get;
            set;
        }

        public string SendClosingCopy
        {
            get;
            set;
        }

        /// <summary>
        /// Presentations start disabled, with an empty category list, a new FormsSettings and empty
        /// strings for the copy and server fields, so those can be read without a null check.
        /// SendHistoryURL is not assigned here and stays null until it is set.
        /// </summary>
        public PresentationSettings ()
		{
			Enabled = false;
            Categories = new List<string>();
            FormsSettings = new FormsSettings();

            SendIntroCopy = "";
            SendBodyCopy = "";
            SendProposedCopy = "";
            SendClosingCopy = "";

            SharePackageServerAPI = "";
            SharePackageServerURL = "";

            SendPackageServerAPI = "";
            SendPackageServerURL = "";
		}
	}
}
