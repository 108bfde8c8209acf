using System.Collections.Generic;

namespace MData
{
	/// <summary>
	/// The package settings of the app's Config.xml (assets): shell id and server, options and preinstalled packages.
	/// Read through Cyvetix.Folio.Config, which parses the same file
	/// </summary>
	public class MPConfig
	{
		public MPConfig( object context )
		{
			var config = Cyvetix.Folio.Config.FromApp();

			// the config adds "-v2" to the shell id, MPackages adds it itself
			var sId = config.ShellPackageKey;
			if ( sId.EndsWith( "-v2" ) )
				sId = sId.Substring( 0, sId.Length - 3 );

			Shell = new ShellConfig() { Id = sId, Server = config.ShellPackageServer };
			Options = new OptionsConfig( config.Options );
			PreinstalledPackages = config.PreinstalledPackages;
		}

		public ShellConfig Shell { get; private set; }

		public OptionsConfig Options { get; private set; }

		public List<Cyvetix.Folio.PreinstallPackage> PreinstalledPackages { get; private set; }

		public class ShellConfig
		{
			public string Id { get; set; }
			public string Server { get; set; }
		}

		public class OptionsConfig
		{
			private Cyvetix.ContentParsers.OptionsList m_options;

			public OptionsConfig( Cyvetix.ContentParsers.OptionsList options )
			{
				m_options = options;
			}

			/// <summary>
			/// The option's value, empty when the config does not set it
			/// </summary>
			public string this[ string sKey ]
			{
				get { return m_options.GetAsString( sKey, "" ); }
			}
		}
	}
}
