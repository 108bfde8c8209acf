namespace MData
{
	public static class Utils
	{
		/// <summary>
		/// Writes a line to the device's debug log
		/// </summary>
		/// <param name="sText">The text to write.</param>
		public static void DebugOut( string sText )
		{
			Android.Util.Log.Debug( "Vanity", sText );
		}
	}
}
