/*
 * Declares a cancellable job with notice of cancellation, and a visual variant that adds a header
 * and a progress bar.
 */
using System;

namespace Obbelix.Helpers.Model
{
	public interface ITaskJobBase
	{
		void Cancel();
		bool IsCanceled { get; }
		event Action IsCanceledChanged;
	}

	public interface ITaskJobVisual : ITaskJobBase
	{
		IIconicHeader Header { get; }
		IProgressBar ProgressBar { get; }
	}
}
