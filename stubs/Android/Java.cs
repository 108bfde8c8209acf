// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.IO, Java.Util.Zip, Java.Interop, Java.Util): plain .NET underneath.
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		object value;

		public Object()
		{
		}

		/// <summary>
		/// Always IntPtr.Zero in this stub, while in Mono.Android it is the JNI reference to the
		/// Java peer.
		/// </summary>
		public IntPtr Handle { get { return IntPtr.Zero; } }

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Empty here, while Mono.Android releases the Java peer's reference.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public override string ToString()
		{
			return value != null ? value.ToString() : base.ToString();
		}

		public static implicit operator Object(int value)
		{
			return new Object { value = value };
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new Object { value = value };
		}

		public static explicit operator int(Object value)
		{
			return (int)value.value;
		}

		public static explicit operator string(Object value)
		{
			return value == null ? null : (string)value.value;
		}
	}

	public abstract class Enum : Object
	{
		public virtual string Name()
		{
			return ToString();
		}
	}

	public sealed class Class : Object
	{
		internal Type type;

		public static Class FromType(Type type)
		{
			return new Class { type = type };
		}
	}

	public class Runtime : Object
	{
		public static Runtime GetRuntime()
		{
			return new Runtime();
		}

		public long FreeMemory()
		{
			return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false);
		}
	}

	public class ClassCastException : System.Exception
	{
		public ClassCastException(string message) : base(message)
		{
		}
	}

	public class IllegalArgumentException : System.Exception
	{
		public IllegalArgumentException(string message) : base(message)
		{
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		string path;

		public File(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// GetFullPath resolves "." and ".." segments, which Java's getAbsolutePath keeps as they
		/// are.
		/// </summary>
		public string AbsolutePath { get { return System.IO.Path.GetFullPath(path); } }
	}

	public class FileOutputStream : Java.Lang.Object
	{
		FileStream stream;

		public FileOutputStream(string name)
		{
			stream = new FileStream(name, FileMode.Create, FileAccess.Write);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public void Flush()
		{
			stream.Flush();
		}

		public void Close()
		{
			stream.Dispose();
		}
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry : Java.Lang.Object
	{
		public ZipEntry(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public bool IsDirectory { get { return Name.EndsWith("/"); } }
	}

	public class ZipFile : Java.Lang.Object
	{
		ZipArchive archive;

		public ZipFile(string name)
		{
			archive = new ZipArchive(System.IO.File.OpenRead(name), ZipArchiveMode.Read, false);
		}

		public int Size()
		{
			return archive.Entries.Count;
		}

		protected override void Dispose(bool disposing)
		{
			archive.Dispose();
		}
	}

	// Reads entry by entry; Read gives -1 at the end of an entry, as in Java.
	public class ZipInputStream : Java.Lang.Object
	{
		ZipArchive archive;
		int next;
		Stream current;

		public ZipInputStream(Stream input)
		{
			archive = new ZipArchive(input, ZipArchiveMode.Read, true);
		}

		public ZipEntry NextEntry
		{
			get
			{
				if (current != null)
					current.Dispose();
				current = null;
				if (next >= archive.Entries.Count)
					return null;
				var e = archive.Entries[next++];
				if (!e.FullName.EndsWith("/"))
					current = e.Open();
				return new ZipEntry(e.FullName);
			}
		}

		/// <summary>
		/// A count of 0 gives -1 here, while Java's ZipInputStream gives 0.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (current == null)
				return -1;
			int n = current.Read(buffer, offset, count);
			return n == 0 ? -1 : n;
		}

		/// <summary>
		/// Leaves the wrapped stream open, unlike Java, whose close also closes the stream it
		/// wraps.
		/// </summary>
		public void Close()
		{
			if (current != null)
				current.Dispose();
			archive.Dispose();
		}
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name)
		{
		}
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
	}
}
