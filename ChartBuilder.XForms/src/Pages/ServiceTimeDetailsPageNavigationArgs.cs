/*
 * Holds a service time's start, end and edit/delete flags, and flattens them into a string
 * dictionary for page navigation.
 */
using System;
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
	public class ServiceTimeDetailsPageNavigationArgs
	{
		public ServiceTimeDetailsPageNavigationArgs(TimeSpan startTime, TimeSpan endTime, bool isEditing, bool canDelete)
		{
			StartTime = startTime;
			EndTime = endTime;
			IsEditing = isEditing;
			CanDelete = canDelete;
		}

		public TimeSpan StartTime { get; }
		public TimeSpan EndTime { get; }
		public bool IsEditing { get; }
		public bool CanDelete { get; }

		public Dictionary<string, string> ToNavigationArgs()
		{
			// Keys come from nameof, so renaming a property changes the key the receiving page
			// must read; TimeSpan values render like "01:30:00" and bools as "True"/"False".
			var navigationArgs = new Dictionary<string, string>
			{
				{ nameof(StartTime), StartTime.ToString() },
				{ nameof(EndTime), EndTime.ToString() },
				{ nameof(IsEditing), IsEditing.ToString() },
				{ nameof(CanDelete), CanDelete.ToString() }
			};

			return navigationArgs;
		}
	}
}
