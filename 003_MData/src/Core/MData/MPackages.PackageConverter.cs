// The package list that the package server answers to
//   GET {shell server}/TLSDataProxy.aspx?pkg={main package id, without "-v2"}&stg={true|false}&na={true|false}
// is one JSON object with one member "packages", an array with one object per package the server holds
// for that main package:
//   title   string  the package id, e.g. "samplepkg10001-v2" (the main/shell package ends in "-v2",
//                   data packages are "samplepkg10001-<suffix>"); the zip holds "<title>.mspec" at its root
//   version string  the package version, the same text as <metadata><version> in the package's .mspec
//                   (an installed package is updated when the two differ)
//   url     string  absolute http(s) URL of the package zip
// Example:
//   {"packages":[{"title":"samplepkg10001-v2","version":"1.0.2","url":"http://apps.example/packages/samplepkg10001-v2.zip"},
//                {"title":"samplepkg10001-menu","version":"1.0.0","url":"http://apps.example/packages/samplepkg10001-menu.zip"}]}
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MData
{
	public class JPackages
	{
		public List<JPackageInfo> packages;
	}

	public class JPackageInfo
	{
		public string title;
		public string version;
		public string url;
	}

	public partial class MPackages
	{
		private partial class PackageConverter : JsonConverter
		{
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				var result = new JPackages() { packages = new List<JPackageInfo>() };

				var list = JObject.Load( reader );
				foreach ( var p in list[ "packages" ] )
				{
					result.packages.Add( new JPackageInfo() { title = (string)p[ "title" ], version = (string)p[ "version" ], url = (string)p[ "url" ] } );
				}

				return result;
			}
		}
	}
}
