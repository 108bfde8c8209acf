using System;
using System.IO;
using Android.App;
using Android.Views;

namespace Cymetra.UI
{
	public struct Size
	{
		public Size(float width, float height)
			: this()
		{
			Width = width;
			Height = height;
		}

		public float Width { get; set; }
		public float Height { get; set; }
	}

	public struct Rectangle
	{
		public Rectangle(float x, float y, float width, float height)
			: this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }

		public Size Size
		{
			get { return new Size(Width, Height); }
		}
	}

	public enum Orientation
	{
		Portrait,
		Landscape
	}

	public enum PopupStyle
	{
		Modal
	}

	public enum PopoverArrowDirection
	{
		Up
	}

	/// <summary>
	/// Built-in icons; content names them as "icon.&lt;Name&gt;". Each is the app asset "Icons/&lt;Name&gt;.png".
	/// </summary>
	public enum IconType
	{
		HomeInverse,
		MediaPlay,
		WarningInverse,
		Bookmark,
		File,
		Pencil,
		Sharesquare,
		Sendtotablet
	}

	/// <summary>
	/// An encoded image (PNG/JPEG), read from a file or an app asset when first needed. Fill gives the
	/// image to be shown aspect-filled into a size.
	/// </summary>
	public class Image
	{
		private string _path;
		private byte[] _data;
		private Size? _fillSize;

		public static Image FromFile(string path)
		{
			return new Image { _path = path };
		}

		public static Image FromByteArray(byte[] data)
		{
			return new Image { _data = data };
		}

		public static Image FromIconType(IconType icon)
		{
			return FromFile("Icons/" + icon + ".png");
		}

		public byte[] ToByteArray()
		{
			if (_data == null)
			{
				using (var stream = Path.IsPathRooted(_path) ? File.OpenRead(_path) : App.Current.Assets.Open(_path))
				using (var memory = new MemoryStream())
				{
					stream.CopyTo(memory);
					_data = memory.ToArray();
				}
			}
			return _data;
		}

		public void SaveAsPng(string path)
		{
			File.WriteAllBytes(path, ToByteArray());
		}

		public Image Fill(Size size)
		{
			return new Image { _path = _path, _data = _data, _fillSize = size };
		}
	}

	/// <summary>
	/// A font by family name and point size.
	/// </summary>
	public class Font
	{
		private string _name;
		private int _size;

		public static Font FromName(string name, int size)
		{
			return new Font { _name = name, _size = size };
		}

		public static Font SystemFontOfSize(int size)
		{
			return new Font { _name = "sans-serif", _size = size };
		}
	}

	/// <summary>
	/// A popup over the current activity that hosts a view of the given type.
	/// </summary>
	public class Popup
	{
		public void Open(Type contentType, PopupStyle style, Size size)
		{
			var activity = App.CurrentActivity;
			var builder = new AlertDialog.Builder(activity);
			if (contentType != null)
				builder.SetView((View)Activator.CreateInstance(contentType, activity));
			builder.SetCancelable(style != PopupStyle.Modal);
			builder.Show();
		}
	}

	/// <summary>
	/// An item of a toolbar.
	/// </summary>
	public class ToolbarButton
	{
		public bool IsEnabled { get; set; }
		public int Tag { get; set; }

		public ToolbarButton()
		{
			IsEnabled = true;
		}
	}
}
