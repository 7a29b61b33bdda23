/*
 * DoEvents takes a duration that defaults to 0.001 seconds, RunTask takes an Action, and
 * DevicePlatform reports a Platform enum value.
 */
using ChartBuilder.Core.Enum;
using System;
using static ChartBuilder.Core.Enum.Platform;

namespace ChartBuilder.Core.Interfaces
{
	public interface IPlatform
	{
		void DoEvents(float durationInSeconds = 0.001f);
		void RunTask(Action action);
		Platform DevicePlatform { get; }
	}
}
