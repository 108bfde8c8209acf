// Stand-in for Mono.Android's Android.Webkit: a WebView that renders nothing, records what it loads and calls its clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
	public class WebView : AbsoluteLayout
	{
		readonly HostWebSettings settings = new HostWebSettings();
		internal WebViewClient client;
		internal WebChromeClient chrome;
		internal readonly List<string> history = new List<string>();
		internal int index = -1;
		internal string Url, Html;
		internal readonly List<string> Scripts = new List<string>();
		internal readonly Dictionary<string, Java.Lang.Object> Interfaces = new Dictionary<string, Java.Lang.Object>();

		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual WebSettings Settings { get { return settings; } }

		public virtual void LoadUrl(string url)
		{
			if (url.StartsWith("javascript:"))
			{
				lock (Scripts)
					Scripts.Add(url.Substring(11));
				return;
			}
			Navigate(url, null, true);
		}

		public virtual void LoadData(string data, string mimeType, string encoding)
		{
			Navigate("data:" + mimeType, data, true);
		}

		public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Navigate(baseUrl ?? "about:blank", data, true);
		}

		// The page comes from the client's ShouldInterceptRequest, a file or the app's assets; the client hears start and finish on the UI loop.
		internal void Navigate(string url, string html, bool push)
		{
			if (push)
			{
				history.RemoveRange(index + 1, history.Count - index - 1);
				history.Add(url);
				index = history.Count - 1;
			}
			Url = url;
			Html = html;
			lock (Scripts)
				Scripts.Clear();
			Host.Post(() =>
			{
				if (Url != url)
					return;
				var c = client;
				if (c != null)
					c.OnPageStarted(this, url, null);
				if (html == null)
					Html = Fetch(url);
				if (c != null)
					c.OnPageFinished(this, url);
			});
		}

		string Fetch(string url)
		{
			try
			{
				var r = client == null ? null : client.ShouldInterceptRequest(this, url);
				if (r != null && r.Data != null)
					using (var s = new StreamReader(r.Data))
						return s.ReadToEnd();
				const string asset = "file:///android_asset/";
				if (url.StartsWith(asset))
					return File.ReadAllText(Path.Combine(Host.AppDirectory, "Assets", Uri.UnescapeDataString(url.Substring(asset.Length))));
				if (url.StartsWith("file://"))
					return File.ReadAllText(Uri.UnescapeDataString(new Uri(url).LocalPath));
			}
			catch (IOException)
			{
			}
			return null;
		}

		// The device's tap on a link: the client may take it, else the WebView goes there.
		internal void FollowLink(string url)
		{
			if (client != null && client.ShouldOverrideUrlLoading(this, url))
				return;
			if (client == null && !url.StartsWith("file:") && !url.StartsWith("http"))
				return;
			Navigate(url, null, true);
		}

		internal List<string> Links()
		{
			if (Html == null)
				return new List<string>();
			return Regex.Matches(Html, "href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
		}

		public virtual void AddJavascriptInterface(Java.Lang.Object @object, string name)
		{
			Interfaces[name] = @object;
		}

		public virtual void SetWebViewClient(WebViewClient client) { this.client = client; }
		public virtual void SetWebChromeClient(WebChromeClient client) { chrome = client; }

		public virtual bool CanGoForward() { return index < history.Count - 1; }

		public virtual void GoForward()
		{
			if (CanGoForward())
				Navigate(history[++index], null, false);
		}

		public virtual bool CanGoBack() { return index > 0; }

		public virtual void GoBack()
		{
			if (CanGoBack())
				Navigate(history[--index], null, false);
		}

		public virtual void Reload()
		{
			if (Url != null)
				Navigate(Url, Url.StartsWith("data:") || Url == "about:blank" ? Html : null, false);
		}

		public virtual void OnResume() { }
		public virtual void OnPause() { }

		public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			lock (Scripts)
				Scripts.Add(script);
		}

		public virtual string Title
		{
			get
			{
				var m = Html == null ? null : Regex.Match(Html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				return m != null && m.Success ? m.Groups[1].Value.Trim() : Url;
			}
		}

		public virtual void ClearView()
		{
			Html = null;
		}
	}

	public interface IValueCallback : IJavaObject
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}

	public enum CacheModes
	{
		Default = -1,
		NoCache = 2
	}

	public abstract class WebSettings : Java.Lang.Object
	{
		public abstract bool JavaScriptEnabled { get; set; }
		public abstract bool DomStorageEnabled { get; set; }
		public abstract void SetSupportZoom(bool support);
		public abstract void SetRenderPriority(RenderPriority priority);
		public abstract CacheModes CacheMode { get; set; }

		public enum RenderPriority
		{
			Normal = 0,
			High = 1
		}
	}

	internal class HostWebSettings : WebSettings
	{
		public override bool JavaScriptEnabled { get; set; }
		public override bool DomStorageEnabled { get; set; }
		public override void SetSupportZoom(bool support) { }
		public override void SetRenderPriority(RenderPriority priority) { }
		public override CacheModes CacheMode { get; set; }
	}

	public enum ClientError
	{
		Unknown = -1,
		HostLookup = -2,
		Connect = -6,
		FileNotFound = -14
	}

	public class WebViewClient : Java.Lang.Object
	{
		public WebViewClient()
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) { return null; }

		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
			handler.Cancel();
		}
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public WebChromeClient()
		{
		}

		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) { return false; }
		public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) { return false; }
		public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) { return false; }
	}

	public class JsResult : Java.Lang.Object
	{
		internal bool? Confirmed;

		public void Confirm() { Confirmed = true; }
		public void Cancel() { Confirmed = false; }
	}

	public class JsPromptResult : JsResult
	{
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		public virtual void Cancel() { }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		internal Stream Data;

		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
			Data = data;
		}
	}

	public class MimeTypeMap : Java.Lang.Object
	{
		static readonly MimeTypeMap singleton = new MimeTypeMap();
		static readonly Dictionary<string, string> types = new Dictionary<string, string>
		{
			{ "html", "text/html" }, { "htm", "text/html" }, { "css", "text/css" }, { "js", "application/javascript" },
			{ "json", "application/json" }, { "xml", "text/xml" }, { "txt", "text/plain" }, { "png", "image/png" },
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "svg", "image/svg+xml" },
			{ "pdf", "application/pdf" }, { "mp4", "video/mp4" }
		};

		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return "";
			var path = url.Split('#', '?')[0];
			var name = path.Substring(path.LastIndexOf('/') + 1);
			var dot = name.LastIndexOf('.');
			return dot < 0 ? "" : name.Substring(dot + 1);
		}

		public static MimeTypeMap Singleton { get { return singleton; } }

		public string GetMimeTypeFromExtension(string extension)
		{
			string t;
			return extension != null && types.TryGetValue(extension.ToLowerInvariant(), out t) ? t : null;
		}
	}

	public sealed class CookieSyncManager : Java.Lang.Object
	{
		static CookieSyncManager instance;

		public static CookieSyncManager CreateInstance(Context context)
		{
			if (instance == null)
				instance = new CookieSyncManager();
			return instance;
		}

		public static CookieSyncManager Instance { get { return CreateInstance(null); } }

		public void StartSync() { }
		public void StopSync() { }
		public void Sync() { }
	}

	public abstract class CookieManager : Java.Lang.Object
	{
		static readonly CookieManager instance = new HostCookieManager();

		public static CookieManager Instance { get { return instance; } }

		public abstract void RemoveAllCookie();
		public abstract void RemoveSessionCookie();

		class HostCookieManager : CookieManager
		{
			public override void RemoveAllCookie() { }
			public override void RemoveSessionCookie() { }
		}
	}
}
