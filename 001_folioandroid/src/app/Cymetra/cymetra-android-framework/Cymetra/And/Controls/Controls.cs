using System;
using Cymetra.UI;

namespace Cymetra.And.Controls
{
	/// <summary>
	/// A toolbar button with an image and a title.
	/// </summary>
	public class CommandBarButton : ToolbarButton
	{
		private Image _image;
		private string _title;
		private EventHandler _clicked;

		public CommandBarButton(Image image, string title, EventHandler clicked)
		{
			_image = image;
			_title = title;
			_clicked = clicked;
		}

		public CommandBarButton(IconType icon, string title, EventHandler clicked)
			: this(Image.FromIconType(icon), title, clicked)
		{
		}
	}

	/// <summary>
	/// A flexible space between toolbar buttons.
	/// </summary>
	public class CommandBarSpace : ToolbarButton
	{
	}

	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}
