using System.IO;
using Android.Graphics;
using Cyvetix.Folio.Api;

namespace folio_android.Utility
{
	public static class ImageInfo
	{
		/// <summary>
		/// The module's dashboard image (option "widget-image"), or null
		/// </summary>
		public static string GetWidgetImage(Module m)
		{
			string sFile = m.Options.GetAsFile("widget-image", "");
			return (!string.IsNullOrEmpty(sFile) && File.Exists(sFile)) ? sFile : null;
		}

		/// <summary>
		/// Height of the module's dashboard image drawn across the given width; 0 when it has none
		/// </summary>
		public static int GetWidgetHeightForBitmap(Module m, int width)
		{
			string sFile = GetWidgetImage(m);
			if (sFile == null)
				return 0;

			using (Bitmap bmp = BitmapFactory.DecodeFile(sFile))
			{
				if (bmp == null || bmp.Width == 0)
					return 0;
				return bmp.Height * width / bmp.Width;
			}
		}
	}
}
