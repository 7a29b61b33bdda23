/*
 * Generic key-based store: Set takes an absolute expiry, Get reads by key, Remove deletes by key.
 */
using System;

namespace ChartBuilder.Core.Services
{
	public interface ICacheService
	{
		void Set<T> (string key, T value, DateTimeOffset absoluteExpiry);
		T Get<T> (string key);
		void Remove (string key);
	}
}
