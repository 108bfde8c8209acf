using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cymetra
{
	/// <summary>
	/// Runs work on a worker thread and hands results back to the main (UI) thread.
	/// </summary>
	public static class Threading
	{
		public static void InvokeOnMainThread(Action action)
		{
			var activity = App.CurrentActivity;
			if (activity != null)
				activity.RunOnUiThread(action);
			else
				action();
		}

		public static void InvokeOnWorkerThread(Action work)
		{
			InvokeOnWorkerThread(work, null);
		}

		public static void InvokeOnWorkerThread(Action work, Action completed)
		{
			Task.Run(() =>
			{
				try
				{
					work();
				}
				catch (Exception ex)
				{
					Tracing.TraceException(ex, "InvokeOnWorkerThread");
				}
				if (completed != null)
					InvokeOnMainThread(completed);
			});
		}

		public static void Sleep(int milliseconds)
		{
			System.Threading.Thread.Sleep(milliseconds);
		}
	}

	/// <summary>
	/// Trace log of the framework and the app (logcat).
	/// </summary>
	public static class Tracing
	{
		const string Tag = "Cymetra";

		public static void Trace(string message)
		{
			Android.Util.Log.Debug(Tag, message ?? "");
		}

		public static void Trace(string format, params object[] args)
		{
			Trace(string.Format(format, args));
		}

		public static void Write(string message)
		{
			Trace(message);
		}

		public static void TraceException(Exception ex, string context)
		{
			Trace("{0}: {1}", context, ex);
		}
	}

	/// <summary>
	/// Calls a method once after the given number of seconds, unless disposed first.
	/// </summary>
	public class Timer : IDisposable
	{
		private System.Threading.Timer _timer;

		public Timer(int seconds, Action callback)
		{
			_timer = new System.Threading.Timer(s => callback(), null, TimeSpan.FromSeconds(seconds), System.Threading.Timeout.InfiniteTimeSpan);
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}

	/// <summary>
	/// Base class with the standard dispose pattern.
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// A typed weak reference whose Target is null once the object is collected.
	/// </summary>
	public class WeakReference<T> where T : class
	{
		private readonly System.WeakReference<T> _reference;

		public WeakReference(T target)
		{
			_reference = new System.WeakReference<T>(target);
		}

		public T Target
		{
			get
			{
				T target;
				return _reference.TryGetTarget(out target) ? target : null;
			}
		}
	}

	public enum PopupProgressMode
	{
		Spinner,
		Indeterminate,
		Bar
	}

	public delegate void ProgressUpdateHandler(object sender, ProgressUpdateEventArgs e);

	public class ProgressUpdateEventArgs : EventArgs
	{
		public ProgressUpdateEventArgs(int percentComplete, string statusText)
		{
			PercentComplete = percentComplete;
			StatusText = statusText;
		}

		public int PercentComplete { get; private set; }
		public string StatusText { get; private set; }
	}

	/// <summary>
	/// A queue of jobs run with at most the given number at a time; reports progress as jobs finish.
	/// </summary>
	public class ProcessingPool<T>
	{
		private readonly int _maxConcurrentJobs;
		private readonly List<Tuple<T, string, Action<T>>> _jobs = new List<Tuple<T, string, Action<T>>>();

		public event ProgressUpdateHandler ProgressUpdate;

		public ProcessingPool(int maxConcurrentJobs)
		{
			_maxConcurrentJobs = maxConcurrentJobs;
		}

		public void AddJob(T item, Action<T> job)
		{
			AddJob(item, null, job);
		}

		public void AddJob(T item, string description, Action<T> job)
		{
			_jobs.Add(Tuple.Create(item, description, job));
		}

		public void ProcessJobs()
		{
			int done = 0, total = _jobs.Count;
			Parallel.ForEach(_jobs, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, _maxConcurrentJobs) }, job =>
			{
				job.Item3(job.Item1);
				int count = System.Threading.Interlocked.Increment(ref done);
				var handler = ProgressUpdate;
				if (handler != null)
					handler(this, new ProgressUpdateEventArgs(count * 100 / total, job.Item2));
			});
			_jobs.Clear();
		}
	}
}
