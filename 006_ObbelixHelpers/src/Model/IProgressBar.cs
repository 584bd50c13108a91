/*
 * Exposes the current progress and the maximum, with events raised when either value changes.
 */
using System;

namespace Obbelix.Helpers.Model
{
	public interface IProgressBar
	{
		int Progress { get; }
		int Maximum { get; }
		event Action MaximumChanged;
		event Action<bool> ProgressChanged;
	}
}
