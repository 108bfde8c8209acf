using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Cyvetix.Folio;
using Cymetra;
using Norralor;

namespace folio_android.Controls
{
    public class BrowserWebViewClient : WebViewClient
    {
        private readonly Activity m_vParent;

        public BrowserWebViewClient(Activity vParent)
        {
            m_vParent = vParent;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (url.StartsWith("folio://") || url.StartsWith("newtab:folio://"))
            {
                var sUrl = url;
                if (sUrl.StartsWith("newtab:"))
                {
                    sUrl = sUrl.Substring(7);
                }
                var aUri = sUrl.Substring(8).Split('/');

                if (aUri.Length > 0)
                {
                    if (aUri[0].Equals("modules") && aUri.Length > 1)
                    {
                        var sModuleId = aUri[1];

                        // Adjust for valid / invalid variations
                        if (sModuleId.StartsWith("location"))
                        {
                            sModuleId = "va-locations1";
                        }

                        // Looks up the module by lowercased id first, then by type. If neither
                        // matches, the link is consumed and nothing happens.
                        var moModule = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId.ToLower()));
                        if (moModule == null)
                        {
                            moModule =
                                AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId.ToLower()));
                        }
                        if (moModule != null)
                        {
                            WidgetAndMenuCreator.StartModule(m_vParent, moModule);
                        }

                    }
                    else if (aUri[0].Equals("root"))
                    {
                        // A root link closes the host activity.
                        m_vParent.Finish();
                    }
                }

                return true;
            }
            // A non-folio link tagged by the page script opens through an ActionView intent,
            // outside this web view.
            if (url.StartsWith("newtab:"))
            {
                var sUrl = url.Substring(7);

                var intent = new Intent(Intent.ActionView, Uri.Parse(sUrl));
                m_vParent.StartActivity(intent);

                return true;
            }
            if (url.StartsWith("tel:"))
            {
                var sNum = url.Replace("//", "");
                MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", ""), "Would you like to call " + sNum.Substring(sNum.IndexOf(':') + 1) + "?", delegate(bool ok)
                                                                                                                                                                     {
                                                                                                                                                                         if (ok)
                                                                                                                                                                         {
                                                                                                                                                                             // ActionDial opens the dialer with the number filled
                                                                                                                                                                             // in rather than placing the call.
                                                                                                                                                                             var intent = new Intent(Intent.ActionDial, Uri.Parse(sNum));
                                                                                                                                                                             m_vParent.StartActivity(intent);
                                                                                                                                                                         }
                                                                                                                                                                     });
                return true;
            }
            // Any other link opens in the app's internal browser instead of this view.
            IntBrowser.CreateInternalBrowser(m_vParent, url);
            return true;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            // The script turns each target=_blank anchor into a same-window link with a newtab:
            // prefix. Without this, ShouldOverrideUrlLoading could not tell those links apart from
            // ordinary ones.
            var sJS = "javascript: " +
                "var allLinks = document.getElementsByTagName('a'); " + 
                "if (allLinks) {" + 
                    "var i;"+
                    "for (i=0; i<allLinks.length; i++) {"+
                        "var link = allLinks[i];" +
                        "var target = link.getAttribute('target'); "+
                        "if (target && target == '_blank') {" +
                            "link.setAttribute('target','_self');"+
                            "link.href = 'newtab:'+link.href;" +
                        "}"+
                    "}"+
                "}";

            // EvaluateJavascript is available from API level 19. Older versions run the same
            // script by loading it as a javascript: URL.
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                view.EvaluateJavascript(sJS, null);

            }
            else
            {
                view.LoadUrl(sJS);

            }

        }
    }
}
