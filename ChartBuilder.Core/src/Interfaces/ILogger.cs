/*
 * Declares levelled logging from Trace up to Fatal, each level taking a text plus params
 * arguments; Error and Fatal also have overloads that carry an Exception.
 */
using System;

namespace ChartBuilder.Core.Interfaces
{
	public interface ILogger
	{
		void Trace(string text, params object[] args);
		void Debug(string text, params object[] args);
		void Info(string text, params object[] args);
		void Warn(string text, params object[] args);
		void Error(string text, params object[] args);
		void Error(Exception ex, string message, params object[] args);
		void Fatal(string text, params object[] args);
		void Fatal(Exception ex, string message, params object[] args);
	}
}
