/*
 * Returns the session log as a list or a single string, persists it, and reads the persisted copy
 * back as a string.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Interfaces
{
	public interface ISessionLog
	{
		IList<string> GetSessionLog();
		string GetSessionLogAsString();
		void PersistSessionLog();
		string GetPersistedSessionLog();
	}
}
