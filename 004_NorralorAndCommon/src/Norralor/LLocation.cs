/*
 * Wraps Android's LocationManager to give the device position from the GPS provider alone. The
 * last known fix can be read on demand. StartUpdates and PauseUpdates turn push updates on and
 * off, and each update is raised as LocationChanged carrying LocationChangedArgs. GetDistance is a
 * separate static helper for the distance between two coordinates.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace Norralor
{
	public class LocationChangedArgs : EventArgs
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Accuracy { get; set; }
	}

	/// <summary>
	/// The device position, from the GPS provider of the location service.
	/// </summary>
	public class LLocation : Java.Lang.Object, ILLocation, ILocationListener
	{
		private LocationManager _manager;

		public event EventHandler LocationChanged;

		public LLocation(Context context)
		{
			_manager = (LocationManager)context.GetSystemService(Context.LocationService);
		}

		public LocationChangedArgs GetLastKnownLocation()
		{
			// Null when GPS has never produced a fix.
			var loc = _manager.GetLastKnownLocation(LocationManager.GpsProvider);
			if (loc == null)
				return null;

			return new LocationChangedArgs { Latitude = loc.Latitude, Longitude = loc.Longitude, Accuracy = loc.Accuracy };
		}

		public void StartUpdates()
		{
			// At most one update per 60000 ms (one minute), and only after moving at least 50
			// metres.
			_manager.RequestLocationUpdates(LocationManager.GpsProvider, 60000, 50, this);
		}

		public void PauseUpdates()
		{
			_manager.RemoveUpdates(this);
		}

		public void OnLocationChanged(Location location)
		{
			// With no subscribers the fix is simply dropped.
			if (LocationChanged != null)
				LocationChanged(this, new LocationChangedArgs { Latitude = location.Latitude, Longitude = location.Longitude, Accuracy = location.Accuracy });
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}

		/// <summary>
		/// Distance in miles between two points (great circle).
		/// </summary>
		public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
		{
			// Haversine formula: the degree differences are converted to radians.
			double dLat = (lat2 - lat1) * Math.PI / 180.0;
			double dLng = (lng2 - lng1) * Math.PI / 180.0;

			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
				Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);

			// 3958.8 is the Earth's mean radius in miles, so one degree of latitude comes to about
			// 69.1 miles.
			return 3958.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}
}
