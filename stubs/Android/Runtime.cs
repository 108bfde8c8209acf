// Stand-in for Mono.Android's Android.Runtime: the Java bridge types, the unhandled-exception hook and the designer hook that Resource.Designer.cs calls.
using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Folio.Tests")]

namespace Android.Runtime
{
	/// <summary>
	/// JavaCast here is a plain CLR cast that throws InvalidCastException unless the object already
	/// is a TResult, whereas Mono.Android's JavaCast converts through the Java object.
	/// </summary>
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			return (TResult)instance;
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e)
		{
			Exception = e;
		}

		public Exception Exception { get; private set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		internal static void Raise(Exception e)
		{
			var h = UnhandledExceptionRaiser;
			if (h != null)
				h(null, new RaiseThrowableEventArgs(e));
		}
	}

	// Once, the app's Resource.UpdateIdValues() gives the libraries' Resource classes the app's values.
	public static class ResourceIdManager
	{
		static bool done;

		public static void UpdateIdValues()
		{
			var t = AndroidHost.Host.ResourceType;
			if (done || t == null)
				return;
			done = true;
			var m = t.GetMethod("UpdateIdValues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			if (m != null)
				m.Invoke(null, null);
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
