/*
 * Exposes one event whose argument is a double, for subscribers to keyboard height changes.
 */
using System;

namespace ChartBuilder.Core.Interfaces
{
	public interface IKeyboardService
	{
		event EventHandler<double> KeyboardHeightChanged;
	}
}
