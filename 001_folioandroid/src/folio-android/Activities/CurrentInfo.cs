namespace folio_android.Activities
{
	/// <summary>
	/// The detail tab LocationsActivity shows
	/// </summary>
	public enum CurrentInfo
	{
		Address = 0,
		Info,
		Contact,
		Hours
	}
}
