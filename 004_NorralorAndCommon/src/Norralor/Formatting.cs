using System;
using System.Globalization;
using System.Linq;

namespace Norralor
{
	public static class Formatting
	{
		/// <summary>
		/// "5.5" gives "$5.50"; a price that is not a number ("Market Price") is shown as it is.
		/// </summary>
		public static string FormatPriceForDisplay(string price)
		{
			if (string.IsNullOrWhiteSpace(price))
				return "";

			decimal dPrice;

			// Invariant culture reads "5.5" the same on any device locale. A leading "$" is
			// accepted: "$5" gives "$5.00".
			if (decimal.TryParse(price.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out dPrice))
				return "$" + dPrice.ToString("0.00", CultureInfo.InvariantCulture);

			return price;
		}

		/// <summary>
		/// "17:30", "17:30:00" or "1730" gives "5:30 PM"; a time that cannot be read is shown as it is.
		/// </summary>
		public static string FormatTimeForDisplay(string time)
		{
			if (string.IsNullOrWhiteSpace(time))
				return "";

			DateTime dtTime;
			string sTime = time.Trim();

			// "0700" is 7:00
			if (sTime.Length == 4 && sTime.All(char.IsDigit))
				sTime = sTime.Insert(2, ":");

			// NoCurrentDateDefault keeps today's date out of the parse. "0730" becomes "07:30",
			// shown as "7:30 AM".
			if (DateTime.TryParse(sTime, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out dtTime))
				return dtTime.ToString("h:mm tt", CultureInfo.InvariantCulture);

			return time;
		}
	}
}
