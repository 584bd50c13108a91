/*
 * Task job with a required header and a progress view model whose maximum starts at the given
 * non-negative value. The same view model is exposed through ITaskJobVisual as IProgressBar.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Helpers.Model
{
  public class TaskJobVisual : TaskJobBase, ITaskJobVisual
  {
    public TaskJobVisual(IIconicHeader header, int maximumProgress = 0)
    {
      if (header == null)
        throw new ArgumentNullException("header");

      if (maximumProgress < 0)
        throw new ArgumentOutOfRangeException("maximumProgress");

      Header = header;
      ProgressBar = new ProgressViewModel
      {
        Maximum = maximumProgress,
      };
    }

    #region ITaskJobVisual

    public IIconicHeader Header { get; private set; }

    public ProgressViewModel ProgressBar { get; private set; }

    IProgressBar  ITaskJobVisual.ProgressBar
    {
	    get { return this.ProgressBar; }
    }

    #endregion
  }
}
