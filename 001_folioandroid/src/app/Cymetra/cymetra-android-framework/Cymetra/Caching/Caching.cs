using System;

namespace Cymetra.Caching
{
	public enum DataCacheOptions
	{
		None
	}

	/// <summary>
	/// A cached value that FillCache loads; Update reloads it when forced or older than the expiry time,
	/// and (when the cache requires it) only while authenticated.
	/// </summary>
	public abstract class DataCache<T>
	{
		private readonly bool _requiresAuthentication;
		private readonly TimeSpan _expiry;
		private DateTime? _loaded;
		private T _data;

		protected DataCache(bool requiresAuthentication, int expiryMinutes)
		{
			_requiresAuthentication = requiresAuthentication;
			_expiry = TimeSpan.FromMinutes(expiryMinutes);
		}

		protected virtual bool IsAuthenticated
		{
			get { return true; }
		}

		public void Update(bool forceReload, Action<bool> callback)
		{
			Update(forceReload, callback, DataCacheOptions.None);
		}

		public virtual void Update(bool forceReload, Action<bool> callback, DataCacheOptions options)
		{
			if (_requiresAuthentication && !IsAuthenticated)
			{
				_loaded = null;
				_data = default(T);
				if (callback != null)
					callback(false);
				return;
			}

			if (!forceReload && _loaded.HasValue && DateTime.Now - _loaded.Value < _expiry)
			{
				if (callback != null)
					callback(false);
				return;
			}

			FillCache(data =>
			{
				_data = data;
				_loaded = DateTime.Now;
				if (callback != null)
					callback(true);
			});
		}

		protected abstract void FillCache(Action<T> callback);
	}
}
