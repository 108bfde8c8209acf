/*
 * Builds log events with fluent builders and posts them as HTTPS form fields to the Loggr service,
 * using Config.LogKey and Config.ApiKey. Events.Create* make builders, and Post hands the built
 * Event to a new LogClient, asynchronously by default through Task.Run. LogClient.Send returns
 * false when either key is unset or the request fails. When EnableDisconnected is on, Post then
 * appends the failed event as one JSON line to a queue file, and FlushEvents resends that file. A
 * static lock serializes all access to the queue file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cymetra.Loggr
{
	/// <summary>
	/// Send turns HTML into "html" and PlainText into "plaintext".
	/// </summary>
	public enum DataType
	{
		PlainText,
		HTML
	}

	/// <summary>
	/// The Loggr log the app posts to; EnableDisconnected keeps events that could not be sent until FlushEvents.
	/// </summary>
	public static class Config
	{
		/// <summary>
		/// Checked only after a send fails. When off, failed events are dropped.
		/// </summary>
		public static bool EnableDisconnected { get; set; }
		/// <summary>
		/// Send treats an empty LogKey or ApiKey as a failure, without trying the network.
		/// </summary>
		public static string LogKey { get; set; }
		public static string ApiKey { get; set; }
	}

	/// <summary>
	/// One log event.
	/// </summary>
	public class Event
	{
		public Event()
		{
			// Tags starts out empty, so AddTags can append to it at once.
			Tags = new List<string>();
		}

		public string Text { get; set; }
		public List<string> Tags { get; private set; }
		public string Source { get; set; }
		public string User { get; set; }
		public string GeoIP { get; set; }
		public string Data { get; set; }
		public DataType DataType { get; set; }
	}

	/// <summary>
	/// Fluent builder of an event; every setter returns the derived event type.
	/// </summary>
	public class FluentEventBase<T> where T : FluentEventBase<T>, new()
	{
		/// <summary>
		/// The Loggr configuration, as seen from events.
		/// </summary>
		protected static class Config
		{
			/// <summary>
			/// Reads the outer Config on every access, so key changes made after a builder is
			/// created are still seen.
			/// </summary>
			public static string LogKey { get { return Cymetra.Loggr.Config.LogKey; } }
			public static string ApiKey { get { return Cymetra.Loggr.Config.ApiKey; } }
		}

		public FluentEventBase()
		{
			Event = new Event();
		}

		public Event Event { get; private set; }

		public T Post()
		{
			return Post(true);
		}

		public virtual T Post(bool async)
		{
			var ev = Event;
			if (async)
				Task.Run(() => new LogClient().Post(ev));
			else
				new LogClient().Post(ev);
			// The cast holds because T must derive from FluentEventBase<T>; returning it lets the
			// calls chain.
			return (T)this;
		}

		public T Text(string text)
		{
			Event.Text = text;
			return (T)this;
		}

		public T Tags(string tags)
		{
			// Tags replaces the list, whereas AddTags appends to it.
			Event.Tags.Clear();
			return AddTags(tags);
		}

		public T AddTags(string tags)
		{
			// Splits on spaces and drops empty entries, so "error  ui" adds ["error","ui"] and
			// null adds nothing. Send joins them again with single spaces.
			Event.Tags.AddRange((tags ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			return (T)this;
		}

		public T User(string user)
		{
			Event.User = user;
			return (T)this;
		}

		public T Source(string source)
		{
			Event.Source = source;
			return (T)this;
		}

		public T GeoIP(string ipAddress)
		{
			Event.GeoIP = ipAddress;
			return (T)this;
		}

		public T Data(string data)
		{
			Event.Data = data;
			return (T)this;
		}

		public T DataType(DataType type)
		{
			Event.DataType = type;
			return (T)this;
		}
	}

	public static class Events
	{
		public static T Create<T>() where T : FluentEventBase<T>, new()
		{
			return new T();
		}

		public static T CreateFromException<T>(Exception ex) where T : FluentEventBase<T>, new()
		{
			return CreateFromException<T>(ex, null);
		}

		public static T CreateFromException<T>(Exception ex, object traceObject) where T : FluentEventBase<T>, new()
		{
			// The exception text is HTML-encoded and each newline becomes <br>, because the event
			// is marked as HTML.
			var data = "<b>Exception</b>: " + System.Net.WebUtility.HtmlEncode(ex.ToString()).Replace("\n", "<br>") + "<br>";
			if (traceObject != null)
				data += "<b>Variable</b>: " + System.Net.WebUtility.HtmlEncode(Dump(traceObject, 3)) + "<br>";
			// The message becomes the text, and the tag list is replaced by "error" alone.
			return Create<T>().Text(ex.Message).Tags("error").Data(data).DataType(Loggr.DataType.HTML);
		}

		public static T CreateFromVariable<T>(object traceObject) where T : FluentEventBase<T>, new()
		{
			return CreateFromVariable<T>(traceObject, 3);
		}

		public static T CreateFromVariable<T>(object traceObject, int depth) where T : FluentEventBase<T>, new()
		{
			// The text is the runtime type's short name, or "null". DataType stays PlainText.
			return Create<T>().Text(traceObject == null ? "null" : traceObject.GetType().Name).Data(Dump(traceObject, depth));
		}

		private static string Dump(object value, int depth)
		{
			try
			{
				using (var writer = new StringWriter())
				using (var json = new JsonTextWriter(writer) { Formatting = Formatting.Indented })
				{
					// Reference loops are skipped instead of throwing.
					JsonSerializer.Create(new JsonSerializerSettings { MaxDepth = depth, ReferenceLoopHandling = ReferenceLoopHandling.Ignore }).Serialize(json, value);
					return writer.ToString();
				}
			}
			catch (Exception)
			{
				// If serializing throws, this falls back to Convert.ToString, which gives "" for
				// null.
				return Convert.ToString(value);
			}
		}
	}

	/// <summary>
	/// Posts events to the Loggr log (https://post.loggr.net/1/logs/{LogKey}/events).
	/// </summary>
	public class LogClient
	{
		/// <summary>
		/// One client is shared by every LogClient instance.
		/// </summary>
		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		/// <summary>
		/// Static, so appends and flushes from all instances and threads exclude one another.
		/// </summary>
		private static readonly object QueueLock = new object();

		private static string QueueFile
		{
			// Lives in the personal folder and holds one JSON-serialized event per line.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "loggr-queue.json"); }
		}

		public void Post(Event ev)
		{
			// Queues the event only when the send failed and disconnected mode is on.
			if (!Send(ev) && Config.EnableDisconnected)
			{
				lock (QueueLock)
					File.AppendAllText(QueueFile, JsonConvert.SerializeObject(ev) + "\n");
			}
		}

		/// <summary>
		/// Sends the events kept while disconnected; those that still fail stay queued.
		/// </summary>
		public void FlushEvents()
		{
			lock (QueueLock)
			{
				if (!File.Exists(QueueFile))
					return;
				// Sends each non-empty line in file order and keeps the lines that fail. ToArray
				// runs every send while the lock is held.
				var failed = File.ReadAllLines(QueueFile).Where(l => l.Length > 0 && !Send(JsonConvert.DeserializeObject<Event>(l))).ToArray();
				// For example, if five events are queued and two fail, the file is rewritten with
				// those two. When none fail, the file is deleted.
				if (failed.Length > 0)
					File.WriteAllLines(QueueFile, failed);
				else
					File.Delete(QueueFile);
			}
		}

		private static bool Send(Event ev)
		{
			if (string.IsNullOrEmpty(Config.LogKey) || string.IsNullOrEmpty(Config.ApiKey))
				return false;
			try
			{
				// Null strings become "" and tags are joined with spaces.
				var fields = new Dictionary<string, string>
				{
					{ "apikey", Config.ApiKey }, { "text", ev.Text ?? "" }, { "tags", string.Join(" ", ev.Tags) },
					{ "source", ev.Source ?? "" }, { "user", ev.User ?? "" }, { "geo", ev.GeoIP ?? "" },
					{ "data", ev.Data ?? "" }, { "dataType", ev.DataType == DataType.HTML ? "html" : "plaintext" }
				};
				var url = "https://post.loggr.net/1/logs/" + Config.LogKey + "/events";
				// .Result blocks the calling thread. A non-success status returns false, while
				// timeouts and network errors end up in the catch.
				using (var response = Http.PostAsync(url, new FormUrlEncodedContent(fields)).Result)
					return response.IsSuccessStatusCode;
			}
			catch (Exception ex)
			{
				// Writes the failure to the trace log and reports it as an unsent event.
				Tracing.Trace("Loggr post failed: {0}", ex.Message);
				return false;
			}
		}
	}

	public static class Users
	{
		/// <summary>
		/// Posts the user's activity on a page as a "user" event.
		/// </summary>
		public static void TrackUser(string username, string email, string page)
		{
			// Sets the page as the text and the email as the data, with DataType left at
			// PlainText.
			var ev = new Event { Text = page, User = username, Data = email };
			ev.Tags.Add("user");
			// Posts in the background and does not report the outcome.
			Task.Run(() => new LogClient().Post(ev));
		}
	}
}
