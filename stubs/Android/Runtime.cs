// Stand-in for Mono.Android's Android.Runtime: the Java bridge types, the unhandled-exception hook and the designer hook that Resource.Designer.cs calls.
using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Folio.Tests")]

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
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
		public bool Handled { get; set; }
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

	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
