/*
 * Reports the device's connection from Android's ConnectivityManager, probes a server with a HEAD
 * request, and sends form GET or POST requests for service clients, all over one HttpClient with a
 * 30-second timeout. Subclasses of ServiceClient call AsyncRequest, which runs the request on a
 * thread-pool task. A failure is stored in LastError and offered to OnFailure; unless OnFailure
 * marks it handled, the failure is traced, shown through RequestManager, and the callback is
 * skipped. Availability builds on Reachability and uses the same HttpClient, blocking its caller
 * until the probe ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;

namespace Cymetra.Network
{
	public enum NetworkStatus
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaWiFiNetwork
	}

	/// <summary>
	/// The device's connection, as the host's connectivity service reports it.
	/// </summary>
	public static class Reachability
	{
		private static ConnectivityManager Connectivity
		{
			// Looked up from the app context on every access, not kept.
			get { return (ConnectivityManager)App.Current.GetSystemService(Context.ConnectivityService); }
		}

		public static NetworkStatus InternetConnectionStatus()
		{
			var info = Connectivity.ActiveNetworkInfo;
			// No active network, or one that is not yet connected, counts as unreachable.
			if (info == null || !info.IsConnected)
				return NetworkStatus.NotReachable;
			// Any connected type other than Wifi, such as mobile or ethernet, is reported as
			// carrier data.
			return info.Type == ConnectivityType.Wifi ? NetworkStatus.ReachableViaWiFiNetwork : NetworkStatus.ReachableViaCarrierDataNetwork;
		}

		public static NetworkStatus LocalWifiConnectionStatus()
		{
			// Asks about the Wifi network by type, so the answer does not depend on which network
			// is active.
			var info = Connectivity.GetNetworkInfo(ConnectivityType.Wifi);
			return info != null && info.IsConnected ? NetworkStatus.ReachableViaWiFiNetwork : NetworkStatus.NotReachable;
		}
	}

	public static class Availability
	{
		public static bool HasInternet
		{
			get { return Reachability.InternetConnectionStatus() != NetworkStatus.NotReachable; }
		}

		/// <summary>
		/// Whether the server answers at serverUrl; when not and showAlerts, tells the user what cannot be done.
		/// </summary>
		public static bool IsServerAvailable(string serverUrl, bool showAlerts, string purpose)
		{
			bool available = false;
			// When offline or given no URL, no request is made, available stays false, and the
			// alert still shows if showAlerts is set.
			if (HasInternet && !string.IsNullOrEmpty(serverUrl))
			{
				try
				{
					// Waiting on Result blocks the calling thread for up to the 30-second timeout.
					// Any status below 500, such as 404 or 401, counts as available; only a 5xx
					// status or an exception counts as down.
					using (var request = new HttpRequestMessage(HttpMethod.Head, serverUrl))
					using (var response = ServiceClient.Http.SendAsync(request).Result)
						available = (int)response.StatusCode < 500;
				}
				catch (Exception ex)
				{
					Tracing.Trace("Server {0} not available: {1}", serverUrl, ex.Message);
				}
			}
			if (!available && showAlerts)
				MessageBox.Alert("Server Unavailable", "A connection cannot be made to the server to " + purpose + ". Please try again later.");
			return available;
		}
	}

	public static class WebUtility
	{
		public static string UrlEncode(string value)
		{
			return System.Net.WebUtility.UrlEncode(value);
		}
	}

	/// <summary>
	/// Shows a service client's progress and network errors to the user.
	/// </summary>
	public class RequestManager
	{
		public string StatusText
		{
			set { Tracing.Trace(value); }
		}

		public void ShowNetworkError(string message)
		{
			MessageBox.Alert("Network Error", message);
		}
	}

	/// <summary>
	/// The request a failure belongs to.
	/// </summary>
	public class RequestContext
	{
		public RequestContext(string url, NameValueCollection postData)
		{
			Url = url;
			PostData = postData;
		}

		internal string Url { get; private set; }
		internal NameValueCollection PostData { get; private set; }
	}

	/// <summary>
	/// The outcome of an asynchronous request.
	/// </summary>
	public class RequestResult
	{
		public bool Succeeded { get; set; }
		public string ResponseText { get; set; }
		public Exception Exception { get; set; }
	}

	/// <summary>
	/// Base of the HTTP service clients: asynchronous GET/POST requests with basic credentials.
	/// A failure goes to OnFailure (status 1 = time-out); the callback is called when OnFailure handles it,
	/// otherwise the error is shown through the RequestManager.
	/// </summary>
	public abstract class ServiceClient
	{
		/// <summary>
		/// Shared by every client and by Availability; when the 30-second timeout runs out,
		/// SendAsync throws TaskCanceledException, which AsyncRequest turns into status 1.
		/// </summary>
		internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly string _username, _password;

		protected ServiceClient(string username, string password)
		{
			_username = username;
			_password = password;
		}

		public RequestManager RequestManager { get; set; }

		public Exception LastError { get; private set; }

		public bool HasLastError
		{
			get { return LastError != null; }
		}

		protected virtual void OnFailure(int statusCode, string message, RequestContext state, ref bool handled)
		{
		}

		protected void AsyncRequest(string url, Action<RequestResult> callback)
		{
			AsyncRequest(url, null, callback);
		}

		protected void AsyncRequest(string url, NameValueCollection postData, Action<RequestResult> callback)
		{
			// Cleared on the caller's thread before the task starts, so HasLastError reads false
			// until a failure sets it again.
			LastError = null;
			Task.Run(async () =>
			{
				var result = new RequestResult();
				int statusCode = 0;
				try
				{
					var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null)
						request.Content = new FormUrlEncodedContent(postData.AllKeys.SelectMany(k => postData.GetValues(k).Select(v => new KeyValuePair<string, string>(k, v))));
					if (!string.IsNullOrEmpty(_username))
						request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password)));
					using (var response = await Http.SendAsync(request))
					{
						// The body is read before the status is checked so that an error body can
						// become the failure message.
						result.ResponseText = await response.Content.ReadAsStringAsync();
						statusCode = (int)response.StatusCode;
						result.Succeeded = response.IsSuccessStatusCode;
						if (!result.Succeeded)
							result.Exception = new Exception(string.IsNullOrEmpty(result.ResponseText) ? response.ReasonPhrase : result.ResponseText);
					}
				}
				catch (TaskCanceledException ex)
				{
					// Status 1 marks a time-out for OnFailure; any other exception leaves
					// statusCode at 0.
					statusCode = 1;
					result.Exception = new TimeoutException("The request timed out.", ex);
				}
				catch (Exception ex)
				{
					result.Exception = ex;
				}

				if (!result.Succeeded)
				{
					LastError = result.Exception;
					// A subclass sets handled to true to have the callback run with the failed
					// result.
					bool handled = false;
					OnFailure(statusCode, result.Exception.Message, new RequestContext(url, postData), ref handled);
					if (!handled)
					{
						Tracing.Trace("Request to {0} failed ({1}): {2}", url, statusCode, result.Exception.Message);
						if (RequestManager != null)
							RequestManager.ShowNetworkError(result.Exception.Message);
						// An unhandled failure ends here, so the callback is never called for it.
						return;
					}
				}
				try
				{
					// Runs on the thread-pool thread, not the UI thread; an exception thrown by
					// the callback is traced and not rethrown.
					callback(result);
				}
				catch (Exception ex)
				{
					Tracing.TraceException(ex, url);
				}
			});
		}
	}
}
