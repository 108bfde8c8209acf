using System;
using System.Collections.Generic;

namespace folio_android.Utility
{
	/// <summary>
	/// The reminders the schedule service returns (Factory.TLSScheduleURL)
	/// </summary>
	public class ScheduledItems
	{
		public List<ScheduledItem> items { get; set; }
	}

	public class ScheduledItem
	{
		public int ID { get; set; }
		public DateTime ScheduledDate { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
	}
}
