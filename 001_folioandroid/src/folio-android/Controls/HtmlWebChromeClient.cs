/*
 * Shows page JavaScript alerts and confirms as native dialogs titled with the shell title. Prompts
 * are passed to the base handling with that title in place of the page URL.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Norralor;

namespace folio_android.Controls
{
    public class HtmlWebChromeClient : WebChromeClient
    {
        private readonly Activity m_a;

        public HtmlWebChromeClient(Activity activity)
        {
            m_a = activity;
        }

        public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
        {
            // The dialog cannot be cancelled, so the only way out is OK, which calls Confirm.
            // Returning true tells the web view the alert is handled here.
            new AlertDialog.Builder(m_a).SetTitle(Globals.Shell.Title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(global::Android.Resource.String.Ok, delegate { result.Confirm(); }).Create().Show();
            return true;
        }

        public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
        {
            return base.OnJsPrompt(view, Globals.Shell.Title, message, defaultValue, result);
        }

        public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
        {
            // OK calls Confirm and Cancel calls Cancel, giving the page's confirm() call true or
            // false.
            new AlertDialog.Builder(m_a).SetTitle(Globals.Shell.Title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(global::Android.Resource.String.Ok, delegate { result.Confirm(); })
                .SetNegativeButton(global::Android.Resource.String.Cancel, delegate { result.Cancel(); }).Create().Show();
            return true;
        }

    }
}
