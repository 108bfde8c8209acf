/*
 * Reads command-bar options from a module and builds bar buttons that open assets. When tapped, a
 * created button finds its asset in the current shell and lets AssetManager offer verbs. It then
 * points the asset's ref at the button's Ref, runs the chosen verb and reports the outcome through
 * the status popup. Provider and AssetPage give AssetManager the button's RefPath as the page
 * content path.
 */
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cymetra;
using Cymetra.And.Assets;
using Cymetra.And.Controls;
using Cymetra.Assets;
using Cymetra.UI;
using System;
using System.Linq;

namespace Cyvetix.Folio
{
    public static class CommandsHelper
    {
        public static string GetMoreButtonText(Module module, string defaultValue)
        {
            return GetButtonText(module, "more", defaultValue);
        }
        public static string GetSlideshowButtonText(Module module, string defaultValue)
        {
            return GetButtonText(module, "slideshow", defaultValue);
        }

        private static string GetButtonText(Module module, string buttonKey, string defaultValue)
        {
            // For buttonKey "More" the key is "bars-more-name"; if the key is missing,
            // defaultValue is returned.
            string optKey = "bars-" + buttonKey.ToLower() + "-name";
            if (module.Options.Has(optKey))
                return module.Options.GetAsString(optKey, defaultValue);

            return defaultValue;
        }

        public static bool HasMoreButton(Module module, bool defaultValue)
        {
            return HasButton(module.Options, "more", defaultValue);
        }
        public static bool HasSlideshowButton(Module module, bool defaultValue)
        {
            return HasButton(module.Options, "slideshow", defaultValue);
        }
        private static bool HasButton(OptionsList options, string buttonKey, bool defaultValue)
        {
            // For "slideshow" the key is "bars-slideshow-display". Only "visible" or "hidden", in
            // any case, decide the result; any other value, such as the default "auto", returns
            // defaultValue.
            string optKey = "bars-" + buttonKey.ToLower() + "-display";
            if (options.Has(optKey))
            {
                string val = options.GetAsString(optKey, "auto").ToLower();
                if (val == "visible")
                    return true;
                else if (val == "hidden")
                    return false;
            }
            return defaultValue;
        }
        public static CommandBarButton CreateBarButton(CommandButton commandButton)
        {
            // Declared before the delegate so the click handler can pass the button itself as the
            // popover anchor.
            CommandBarButton cbb = null;
			if (commandButton != null)
			{
				cbb = new CommandBarButton(commandButton.IconImage, commandButton.Title, delegate
				{
					// The asset is looked up at tap time, so it comes from whichever shell is
					// loaded then; if no asset is found, the tap does nothing.
					var asset = AppManager.Content.Shell.Assets.Find(commandButton.AssetId);
					if (asset != null)
					{
						var assetManager = new AssetManager();
						assetManager.HandleAssetClick(cbb, asset, PopoverArrowDirection.Up, (res) =>
							{
								if (res != null)
								{
									var aph = new Provider(commandButton.RefPath);
									var oldRef = asset.Content.GetElement("ref","");
									// The asset's first ref is saved once under "old-ref", so
									// later taps can restore it after a button has overwritten
									// "ref".
									if (!asset.Content.Elements.ContainsKey("old-ref"))
										asset.Content.Elements.Add("old-ref", oldRef);
									
                                    var newRef = asset.Content.GetElement("old-ref", "");

                                    var rf = commandButton.Ref;
                                    if (string.IsNullOrWhiteSpace(rf))
										rf = commandButton.Ref;

									// A non-empty button Ref replaces the asset's ref; otherwise
									// the saved original is put back.
									if (!string.IsNullOrEmpty(rf))
										asset.Content.Elements["ref"] = rf;
									else
                                        asset.Content.Elements["ref"] = newRef;
									
									assetManager.HandleAssetVerb(aph, res.Asset, res.Verb, (AssetResult result) => {
										if (result.Success)
										{
											// Audio open results are told apart by their message
											// text. "paused" and "playing" get their own prompts,
											// and a missing message hides the popup.
											if (asset.Content.Type == "audio" && res.Verb.Type == "open" && result.Message.Contains("paused"))
											{
												AppManager.UI.StatusPopup.Show("Audio was paused, click here to restart.", IconType.MediaPlay);
											}
											else if (asset.Content.Type == "audio" && res.Verb.Type == "open" && result.Message.Contains("playing"))
											{
												AppManager.UI.StatusPopup.Show("Audio is playing, tap again to pause.");
											}
											else if (asset.Content.Type == "audio" && res.Verb.Type == "open" && !result.HasMessage)
											{
												AppManager.UI.StatusPopup.Hide(true);
											}
											else if (result.HasMessage)
											{
												AppManager.UI.StatusPopup.Show(result.Message, 4);
											}
										}
										else
										{
											// A failure always shows its message with a warning
											// icon for 4 seconds.
											AppManager.UI.StatusPopup.Show(result.Message, IconType.WarningInverse, 4);
										}
									});
								}
							});
					}
				});
			}

            return cbb;
        }
    }

    /// <summary>
    /// Supplies AssetManager with a fixed content path and the current view; JumpToPage is not
    /// supported and throws.
    /// </summary>
    class Provider : IAssetPageProvider
    {
        private string _path;

        public Provider(string path)
        {
            _path = path;
        }

        public void JumpToPage(string pageId)
        {
            throw new NotSupportedException();
        }

        public object Element
        {
            get 
            {
                return AppManager.UI.CurrentView;
            }
        }

        public IAssetPage CurrentPage 
        { 
            get
            {
                return new AssetPage(_path);
            }
        }

    }

    /// <summary>
    /// Only ContentPath returns a value; every other member throws NotSupportedException.
    /// </summary>
    class AssetPage : IAssetPage
    {
        private string _path;

        public AssetPage(string path)
        {
            _path = path;
        }
        public string Id { get { throw new NotSupportedException(); } }
        public string ContentPath { get { return _path; } }
        public string ContentFile { get { throw new NotSupportedException(); } }
        public Cymetra.Assets.PageContentType ContentType { get { throw new NotSupportedException(); } }
        public Size ContentSize { get { throw new NotSupportedException(); } }
        public float ViewPortScale { get { throw new NotSupportedException(); } }
    }    

}
