/*
 * Declares a disposable console interaction with content, a header and attach and detach hooks,
 * and a variant that receives clock start, stop and tick callbacks.
 */
using System;

namespace Obbelix.Helpers.Model.Interactions
{
	public interface IInteractionConsole : IInteraction, IDisposable
	{
		object Content { get; }
		IIconicHeader Header { get; }
		void OnAttached();
		void OnDetached();
	}

	public interface IInteractionConsoleShowClock : IInteractionConsole
	{
		void OnClockStart(Action<TimeSpan> config);
		void OnClockStop();
		void OnClockTick();
	}
}
