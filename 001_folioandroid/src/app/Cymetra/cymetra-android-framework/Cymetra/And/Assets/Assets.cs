using System;
using Android.Content;
using Cymetra.Assets;
using Cymetra.UI;

namespace Cymetra.And.Assets
{
	/// <summary>
	/// A verb an asset offers ("open").
	/// </summary>
	public class AssetVerb
	{
		public AssetVerb(string type)
		{
			Type = type;
		}

		public string Type { get; private set; }
	}

	/// <summary>
	/// An asset with the verb chosen for it.
	/// </summary>
	public class AssetAction
	{
		public AssetAction(Asset asset, AssetVerb verb)
		{
			Asset = asset;
			Verb = verb;
		}

		public Asset Asset { get; private set; }
		public AssetVerb Verb { get; private set; }
	}

	/// <summary>
	/// Carries out asset actions when a button or hotspot is tapped.
	/// </summary>
	public class AssetManager
	{
		/// <summary>
		/// Chooses the verb for a tapped asset; an asset offers the one verb "open".
		/// </summary>
		public void HandleAssetClick(object sender, Asset asset, PopoverArrowDirection arrowDirection, Action<AssetAction> picked)
		{
			picked(asset == null ? null : new AssetAction(asset, new AssetVerb("open")));
		}

		/// <summary>
		/// Opens the asset's "ref" (a url, or a file beside the current page) in the app that views it.
		/// </summary>
		public void HandleAssetVerb(IAssetPageProvider provider, Asset asset, AssetVerb verb, Action<AssetResult> done)
		{
			try
			{
				var target = asset.Content.GetElement("ref", "");
				if (!target.Contains("://"))
				{
					var folder = provider != null && provider.CurrentPage != null ? provider.CurrentPage.ContentPath : asset.Path;
					target = "file://" + System.IO.Path.Combine(folder ?? "", target);
				}
				var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(target));
				intent.AddFlags(ActivityFlags.NewTask);
				App.Current.StartActivity(intent);
				done(new AssetResult(true, null));
			}
			catch (Exception ex)
			{
				done(new AssetResult(false, ex.Message));
			}
		}
	}

	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}
